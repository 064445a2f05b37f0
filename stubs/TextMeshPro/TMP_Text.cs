// Stands in for TextMeshPro (TMPro.TMP_Text, TextMeshPro, TextMeshProUGUI): text components that keep their text and
// colour; nothing is laid out or drawn.
using UnityEngine;

namespace TMPro
{
    public abstract class TMP_Text : MonoBehaviour
    {
        [SerializeField]
        protected string m_text = "";

        [SerializeField]
        protected Color m_fontColor = Color.white;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }

        public virtual Color color
        {
            get { return m_fontColor; }
            set { m_fontColor = value; }
        }
    }

    /// <summary>A text shown in the world (drawn by a mesh renderer).</summary>
    public class TextMeshPro : TMP_Text
    {
    }

    /// <summary>A text shown on a UI canvas.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
