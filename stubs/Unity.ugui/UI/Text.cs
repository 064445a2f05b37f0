// Stands in for the Unity UI package (UnityEngine.UI.Text): the text and font size are kept and read back;
// nothing is drawn.
namespace UnityEngine.UI
{
    public class Text : Graphic
    {
        private string m_Text = string.Empty;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }

        // Unity's default font size.
        public int fontSize { get; set; } = 14;
    }
}
