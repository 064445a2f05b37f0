// Stands in for the Unity UI package (UnityEngine.UI.HorizontalLayoutGroup): its settings are kept and read
// back; no layout is computed.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class HorizontalLayoutGroup : UIBehaviour
    {
        public bool childControlWidth { get; set; } = true;

        public bool childControlHeight { get; set; } = true;
    }
}
