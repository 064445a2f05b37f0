/*
 * Extends the UI slider with an onSelect event, which fires after the base selection handling
 * whenever the slider gains selection while not in the disabled state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
namespace brivatia
{
    public class MenuSlider :  UnityEngine.UI.Slider
    {
        public UnityEvent onSelect;
       
        public override void OnSelect(UnityEngine.EventSystems.BaseEventData eventData)
        {
            base.OnSelect(eventData);
            if (currentSelectionState != UnityEngine.UI.Selectable.SelectionState.Disabled)
            {
                onSelect.Invoke();
            }
        }
    }
}
