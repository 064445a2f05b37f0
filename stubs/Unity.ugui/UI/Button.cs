// Stands in for the Unity UI package (UnityEngine.UI.Button): a selectable with an onClick event whose Invoke runs
// its listeners. No input is read, so nothing clicks it.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }
}
