// Stands in for the Unity UI package (UnityEngine.UI.Button): a selectable with an onClick event whose Invoke runs
// its listeners. A submit sent to it while it is active and interactable clicks it.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Button : Selectable, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable())
            {
                onClick.Invoke();
            }
        }
    }
}
