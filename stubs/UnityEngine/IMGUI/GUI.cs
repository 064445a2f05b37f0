// Stands in for the Unity engine (UnityEngine.GUI, immediate-mode GUI): nothing is drawn; the content colour,
// matrix and skin are kept and read back.
namespace UnityEngine
{
    public class GUI
    {
        private static GUISkin s_Skin;

        public static GUISkin skin
        {
            get
            {
                if (s_Skin == null)
                {
                    s_Skin = ScriptableObject.CreateInstance<GUISkin>();
                }
                return s_Skin;
            }
            set { s_Skin = value; }
        }

        public static Color contentColor { get; set; } = Color.white;

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void Label(Rect position, string text)
        {
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
        }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect, Color color, float borderWidth, float borderRadius)
        {
        }
    }

    public enum ScaleMode
    {
        StretchToFill = 0,
        ScaleAndCrop = 1,
        ScaleToFit = 2
    }
}
