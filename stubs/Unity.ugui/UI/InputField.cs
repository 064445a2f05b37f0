// Stands in for the Unity UI package (UnityEngine.UI.InputField): the text is kept and read back; no keyboard
// input is read.
namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        private string m_Text = string.Empty;

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }
    }
}
