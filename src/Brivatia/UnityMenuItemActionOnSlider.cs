/*
 * Connects a MenuSlider to this item: value changes play the slider sound, and selection plays the
 * selection-change sound. Left or right input adjusts the value through OnExternalAdjust, and
 * subclasses set the initial value in OnStart.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

namespace brivatia
{
    public class UnityMenuItemActionOnSlider : UnityMenuItemAction
    {
        public MenuSlider button;

        private bool hasInitialised;

        void Start()
        {
            button.onValueChanged.AddListener(OnValueChanged);
            button.onSelect.AddListener(OnSelected);
            OnStart();

            // Set after OnStart, so value changes made while setting the initial value stay
            // silent.
            hasInitialised = true;
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnValueChanged(float value)
        {
            if (hasInitialised)
            {
                GameAudioManager.PlayMenuSliderMoveSound();
            }
        }

        protected virtual void OnSelected()
        {
            GameAudioManager.PlayMenuSelectionChangeSound();
        }

        public override bool OnExternalAdjust(float change)
        {
            if (button)
            {
                // Clamps to the slider range; for example, 0.95 plus 0.1 with a maximum of 1 gives
                // 1.
                float newVal = Mathf.Clamp(button.value + change, button.minValue, button.maxValue);
                button.value = newVal;
                OnValueChanged(newVal);
                return true;
            }
            return false;
        }
    }
}
