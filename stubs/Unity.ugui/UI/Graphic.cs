// Stands in for the Unity UI package (UnityEngine.UI.Graphic): the base of the drawn UI components; its colour is
// kept and read back, nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;

        public RectTransform rectTransform
        {
            get { return GetComponent<RectTransform>(); }
        }
    }
}
