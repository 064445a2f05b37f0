/*
 * Connects a MenuButton to this item. A click and an external trigger both run OnClick, which
 * subclasses override, and selecting the button plays the selection-change sound; the button must
 * be assigned before Start.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

namespace brivatia
{
    public class UnityMenuItemActionOnClick : UnityMenuItemAction
    {
        public MenuButton button;

        void Start()
        {
            button.onClick.AddListener(OnClick);
            button.onSelect.AddListener(OnSelect);
        }

        protected virtual void OnClick()
        {
        }

        protected virtual void OnSelect()
        {
            GameAudioManager.PlayMenuSelectionChangeSound();
        }

        public override bool OnExternalTrigger()
        {
            OnClick();
            return true;
        }
    }
}
