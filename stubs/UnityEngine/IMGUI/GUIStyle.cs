// Stands in for the Unity engine (UnityEngine.GUIStyle, GUIStyleState, GUISkin, GUIContent): the values set are
// kept and read back, and a style made from another copies it.
namespace UnityEngine
{
    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
            normal = new GUIStyleState();
        }

        public GUIStyle(GUIStyle other)
        {
            normal = new GUIStyleState();
            if (other != null)
            {
                fontSize = other.fontSize;
                normal.textColor = other.normal.textColor;
            }
        }

        public int fontSize { get; set; }

        public GUIStyleState normal { get; set; }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle button { get; set; } = new GUIStyle();
    }

    public class GUIContent
    {
        public GUIContent(string text)
        {
            this.text = text;
        }

        public string text { get; set; }
    }
}
