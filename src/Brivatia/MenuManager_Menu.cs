/*
 * Wraps a CanvasGroupFader to fade a menu on and off, and keeps UI focus on the menu while it is
 * shown. StartFadingOn captures the current EventSystem. From then on, Update reselects the
 * default Selectable whenever nothing active is selected, after a 0.1 s wait and only while the
 * debug runtime menu is closed. GatherToolTips collects the tooltip types of child menu items that
 * contain a Selectable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace brivatia
{

    [RequireComponent(typeof(CanvasGroupFader))]
    public class MenuManager_Menu : MonoBehaviour
    {

        public bool _pauseGameWhenActive = false;

        public bool _frontEndMenu = false;

        public bool _allowBack = false;

        public GameObject _defaultSelection = null;

        public ToolTipData.eToolTipTypes _toolTipType;

        private CanvasGroupFader _canvasGroupFader;

        /// <summary>
        /// Set only by StartFadingOn and not cleared by StartFadingOff, so selection restoring
        /// stays inactive until the menu has first been faded on.
        /// </summary>
        private EventSystem _evRef;

        /// <summary>
        /// Unscaled seconds spent with no valid selection; reset to 0 whenever a selection exists
        /// or has just been restored.
        /// </summary>
        private float _timer;

        private void Awake ()
        {
            _canvasGroupFader = GetComponent<CanvasGroupFader>();
            if (_defaultSelection)
            {
                _defaultSelectable = _defaultSelection.GetComponent<Selectable>();
            }
        }

        public bool IsFadingOff () => _canvasGroupFader.IsFadingDown();

        public bool IsFadingOn () => _canvasGroupFader.IsFadingUp();

        /// <summary>
        /// Off means the fade timer sits at exactly 0 and no fade is running, so a menu still
        /// fading out does not count as off.
        /// </summary>
        public bool IsOff () => _canvasGroupFader._fadeTimer == 0.0f && !_canvasGroupFader.IsFading();

        public bool IsFading () => _canvasGroupFader.IsFading();

        public void StartFadingOff ()
        {
            // Only requests a new target when the current target differs, and the same check
            // guards StartFadingOn.
            if (_canvasGroupFader._fadeTargetTime != 0.0f)
            {
                _canvasGroupFader.SetFadeTarget(0.0f);
            }
        }

        public void StartFadingOn ()
        {
            if (_canvasGroupFader._fadeTargetTime != 1.0f)
            {
                _canvasGroupFader.SetFadeTarget(1.0f);
                _evRef = EventSystem.current;
            }
        }

        private Selectable _defaultSelectable;

        private void Update ()
        {
            if (_defaultSelection != null)
            {
                if (_evRef)
                {
                    // restore default selection in the case that nothing is selected OR whatever obj was selected has disappeared
                    //Sanity check to ensure we only try to set currentselected to default when our menu is active
                    if((_evRef.currentSelectedGameObject == null || !_evRef.currentSelectedGameObject.activeInHierarchy)) {

                        if(!DebugManager.IsDebugRuntimeMenuActive) {
                            // Unscaled time keeps this countdown running while Time.timeScale is
                            // 0.
                            _timer += Time.unscaledDeltaTime;

                            // After the selection is lost, roughly 0.1 s of frames pass before
                            // focus returns to the default, and only if that Selectable is
                            // interactable. The return keeps the timer from being reset at the
                            // bottom.
                            if (_timer >= 0.1f && _defaultSelectable.IsInteractable())
                            {
                                _evRef.SetSelectedGameObject(_defaultSelection.gameObject);
                                _timer = 0.0f;
                            }
                            return;
                        }
                    }
                }
            }

            _timer = 0.0f;
        }

        public List<ToolTipData.eToolTipTypes> GatherToolTips ()
        {
            List<ToolTipData.eToolTipTypes> toolTipTypes = new List<ToolTipData.eToolTipTypes>();

            UnityMenuItem[] items = gameObject.GetComponentsInChildren<UnityMenuItem>();
            foreach (UnityMenuItem item in items)
            {
                if (item)
                {
                    // Items whose hasToolTip is the zero enum value are skipped, and an item
                    // counts only if it or a child has a Selectable. Duplicates are kept, so one
                    // type can appear several times.
                    if (item.hasToolTip != 0 && item.gameObject.GetComponentInChildren<Selectable>())
                    {
                        toolTipTypes.Add(item.hasToolTip);
                    }
                }
            }

            return toolTipTypes;
        }
    }
}
