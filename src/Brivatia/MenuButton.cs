/*
 * Extends the UI button with two serialized events: onSelect fires after the base selection
 * handling unless the button is in the disabled state, and onDeselect fires after every loss of
 * selection.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
namespace brivatia
{
    public class MenuButton : UnityEngine.UI.Button
    {
        public UnityEvent onSelect;
        public UnityEvent onDeselect;

        public override void OnSelect(UnityEngine.EventSystems.BaseEventData eventData)
        {
            base.OnSelect(eventData);
            if (currentSelectionState != UnityEngine.UI.Selectable.SelectionState.Disabled)
            {
                onSelect.Invoke();
            }
        }

        public override void OnDeselect(UnityEngine.EventSystems.BaseEventData eventData)
        {
            base.OnDeselect(eventData);
            onDeselect.Invoke();
        }
    }
}
