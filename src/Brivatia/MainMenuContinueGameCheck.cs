/*
 * Shows a warning screen first, then switches the main menu between a "continue" layout and a "no
 * save" layout, depending on whether the loaded save has got past the game's first reload point.
 * OnEnable grabs the current EventSystem and records the first reload point's name. Update waits
 * until the warning is dismissed, either by a MenuSelect press or by _maxWarningTime of unscaled
 * time passing. After that it calls CheckForSave every frame and keeps a default button selected.
 * CheckForSave rebuilds the layout only on first setup or when the save state changes, and only
 * while the save manager is idle.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace brivatia
{

    public class MainMenuContinueGameCheck : MonoBehaviour
    {
        //Internal
        private string _initialCheckpointName;
        /// <summary>
        /// False until CheckForSave first applies a layout; this forces that first application even
        /// when m_SaveExists already matches the fresh result.
        /// </summary>
        private bool _setUpScreen = false;

        //References
        public GameObject _noSaveDataObject;
        public Button _noSaveDataDefaultButton;
        public GameObject _saveDataObject;
        public Button _saveDataDefaultButton;
        public Button _alternateDefaultButton;

        public CanvasGroupFader _epilepsyWarningFader;

        public float _maxWarningTime;

        /// <summary>
        /// Save state last applied to the screen; CheckForSave compares the fresh result against it
        /// to detect a change.
        /// </summary>
        private bool m_SaveExists = false;

        EventSystem _evRef;
        /// <summary>
        /// Never reset, so once the warning has been dismissed, later re-enables skip straight to
        /// the save check.
        /// </summary>
        bool _shownWarning = false;
        float _warningTimer = 0;

        void OnEnable()
        {
            _evRef = UnityEngine.EventSystems.EventSystem.current;


            // On a re-enable after dismissal, hide the warning at once and refresh the layout
            // without waiting a frame.
            if (_shownWarning)
            {
                _epilepsyWarningFader.SetFadeTarget(0);
                CheckForSave();
            }
            else
            {
                // Otherwise restart the countdown, so the full _maxWarningTime counts from this
                // enable.
                _warningTimer = 0;
            }

            // Element 0 is taken as the game's starting point; a save whose furthest checkpoint
            // still equals it counts as having no save.
            _initialCheckpointName = AppManagerSomerville.singleton.masterGameDefinition.gameProgressionDefinitionMaster.GatherAllReloadPoints()[0].developerName;
        }

        // Update is called once per frame
        void Update()
        {
            if (_shownWarning)
            {
                CheckForSave();


                // Restores a selection when nothing is selected or the selected object is hidden,
                // so navigation has a starting button; skipped while the debug runtime menu is
                // open so it can keep focus.
                if (_evRef && (_evRef.currentSelectedGameObject == null || !_evRef.currentSelectedGameObject.activeInHierarchy)
                && !DebugManager.IsDebugRuntimeMenuActive)
                {
                    if (m_SaveExists)
                    {
                        _evRef.SetSelectedGameObject(_saveDataDefaultButton.gameObject);

                    }
                    else
                    {
                        _evRef.SetSelectedGameObject(_noSaveDataDefaultButton.gameObject);
                    }
                }
            }
            else
            {
                // Unscaled time keeps the countdown running even when Time.timeScale is 0.
                _warningTimer += Time.unscaledDeltaTime;

                // A press counts only on the frame it goes down; either that or the timeout
                // dismisses the warning.
                if(AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.MenuSelect, out float _, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly) || _warningTimer >= _maxWarningTime)
                {
                    _epilepsyWarningFader.SetFadeTarget(0);
                    _shownWarning = true;
                }
            }
        }

        private void CheckForSave()
        {
            //Check if we have save data and update things accordingly
            var saveExist = AppManagerSomerville.singleton.platformManager != null && AppManagerSomerville.singleton.platformManager.GetSaveManager() != null && AppManagerSomerville.singleton.platformManager.GetSaveManager().HasSaveLoaded() && AppManagerSomerville.singleton.platformManager.GetSaveManager().GetSaveData().furthestCheckpointName != _initialCheckpointName;

            if (m_SaveExists != saveExist || !_setUpScreen)
            {
                // While a load or save is in progress nothing is applied; because _setUpScreen and
                // m_SaveExists stay unchanged, the same check retries on the next Update.
                if (AppManagerSomerville.singleton.platformManager.GetSaveManager().GetLoadSaveStatus() == PlatformSaveManager.LoadSaveStatus.eIdle)
                {
                    _setUpScreen = true;

                    m_SaveExists = saveExist;

                    if (m_SaveExists)
                    {
                        _saveDataObject.SetActive(true);
                        _noSaveDataObject.SetActive(false);

                        // Makes the continue button interactable again whenever the save layout is
                        // shown.
                        _saveDataDefaultButton.interactable = true;

                        _evRef.SetSelectedGameObject(_saveDataDefaultButton.gameObject);
                    }
                    else
                    {
                        _saveDataObject.SetActive(false);
                        _noSaveDataObject.SetActive(true);

                        _evRef.SetSelectedGameObject(_noSaveDataDefaultButton.gameObject);
                    }
                }
            }
        }
    }

}
