/*
 * Runs a single-active-menu state machine over the MenuType entries: _activeMenu is the menu shown
 * or fading, _desiredMenu waits until the active one reports off, and _menuStack holds menus to
 * return to through PopMenu. Requests go through SetMenuWanted, which starts fades and queues
 * menus. Update opens the pause or hotkey menu when the game is ready with no menu up, handles the
 * back control, performs the swap once the active menu is off, and rebuilds tooltips every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace brivatia {
    public class UnityMenuManager : MonoBehaviour {
        public static bool UseSlidingAnimation = false;

        public InputControllerSomerville.eControlType _pauseGameControl;
        public InputControllerSomerville.eControlType _menuBackControl;

        /// <summary>
        /// These names are resolved through FindMenuType; an empty _backMenuName makes the back
        /// control pop _menuStack instead.
        /// </summary>
        public string _pauseMenuName;
        public string _backMenuName;
        public string _hotKeyMenuName;
        public KeyCode _menuHotKey = KeyCode.M;
        public Transform spawnParent;

        public List<MenuType> _menuTypes;
        private List<MenuType> _menuStack = new List<MenuType>();

        public GameObject _frontEndBG;
        public GameObject _pauseMenuBG;

        private MenuType _activeMenu;
        /// <summary>
        /// The menu queued to replace _activeMenu; Update activates it only after the active menu
        /// reports IsOff, so the old menu finishes fading first.
        /// </summary>
        private MenuType _desiredMenu;

        void Start() {
        }

        /// <summary>
        /// True only while a menu is active and its _pauseGameWhenActive is set.
        /// </summary>
        public bool IsPausingGameControl {
            get {
                MenuManager_Menu activeMenu = FindActiveMenu();
                return activeMenu && activeMenu._pauseGameWhenActive;
            }
        }

        MenuManager_Menu FindActiveMenu() {
            if (_activeMenu == null) {
                return null;
            }

            return _activeMenu._menuManager;
        }

        public bool ActiveMenuInteractive() {
            return (_activeMenu != null) && !_activeMenu._menuManager.IsFading();
        }

        void Update() {
            float elapsed = Time.unscaledDeltaTime;

            // The pause control is checked first, so on a frame where both it and the hotkey are
            // pressed, only the pause menu is requested.
            if (AppManagerSomerville.IsGameReady && FindActiveMenu() == null) {
                if (AppManagerSomerville.singleton.screenFadeManager.IsCompletelyFadedIn()) {
                    if (AppManagerSomerville.singleton.inputControllerManager.currentInputController
                        .GetInput(_pauseGameControl, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly)) {
                        SetMenuWanted(_pauseMenuName, true);
                    } else if (Input.GetKeyDown(_menuHotKey)) {
                        SetMenuWanted(_hotKeyMenuName, true);
                    }
                }
            }


            if (FindActiveMenu() != null && !_activeMenu._menuManager.IsFading() && _activeMenu._menuManager._allowBack) {
                // Back works only if there is somewhere to go: a pushed menu or a configured back
                // menu name.
                if (_menuStack.Count > 0 || _backMenuName.Length > 0) {
                    if (AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(
                            _menuBackControl,
                            InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly)) {
                        // A configured back menu wins over the stack, and the stack is left
                        // untouched in that case.
                        if (_backMenuName.Length > 0) {
                            SetMenuWanted(_activeMenu, false);
                            SetMenuWanted(_backMenuName, true);
                        } else {
                            PopMenu();
                        }

                        GameAudioManager.PlayMenuCancelSound();
                    }
                }
            }

            // This is the handoff point: the old menu's object is deactivated, then the queued
            // menu is activated and faded on, or with nothing queued the manager is left with no
            // menu.
            if (_activeMenu != null && _activeMenu._menuManager.IsOff()) {
                if (_desiredMenu != null) {
                    _activeMenu._menuManager.gameObject.SetActive(false);
                    _activeMenu = _desiredMenu;
                    _desiredMenu = null;
                    _activeMenu._menuManager.gameObject.SetActive(true);
                    _activeMenu._menuManager.StartFadingOn();
                } else {
                    _activeMenu._menuManager.gameObject.SetActive(false);
                    _activeMenu = null;
                }

                SetSelectedObject();
                UpdateMenuBackground();
            }

            GatherToolTips(_activeMenu);
        }

        // get list of tooltips from active menu
        void GatherToolTips(MenuType menu) {
            ToolTipManager.ClearToolTips();

            if (menu != null) {
                // see if we have or tooltip types
                List<ToolTipData.eToolTipTypes> tooltips = menu._menuManager.GatherToolTips();

                // A non-empty list from the menu takes precedence over its single _toolTipType.
                if (tooltips.Count > 0) {
                    for (int t = 0; t < tooltips.Count; t++) {
                        ToolTipManager.SetTooltip(tooltips[t], true);
                    }
                } else
                    // otherwise see if we have one main tooltip type
                if (menu._menuManager._toolTipType != ToolTipData.eToolTipTypes.NoTooltip) {
                    ToolTipManager.SetTooltip(menu._menuManager._toolTipType, true);
                }
            }
        }

        public void EnsureRegistered(UnityMenuCollection instance) {
        }

        /// <summary>
        /// A linear search; with duplicate names the first entry wins, and null is returned when
        /// none match.
        /// </summary>
        public MenuType FindMenuType(string menuName) {
            foreach (MenuType t in _menuTypes) {
                if (t != null && t._name == menuName) {
                    return t;
                }
            }

            return null;
        }

        public void SetMenuWanted(string menuName, bool wanted) {
            MenuType menuMatched = FindMenuType(menuName);

            SetMenuWanted(menuMatched, wanted);
        }

        public void SetMenuWanted(MenuType menu, bool wanted) {
            if (menu != null) {
                if (wanted) {
                    // Re-requesting the active menu while it fades off reverses the fade and drops
                    // any queued replacement; if it is fading on or already shown, nothing
                    // changes.
                    if (menu == _activeMenu) {
                        if (menu._menuManager.IsFadingOff()) {
                            menu._menuManager.StartFadingOn();
                            _desiredMenu = null;
                        }
                    } else {
                        if (_activeMenu != null) {
                            if (!_activeMenu._menuManager.IsFadingOff()) {
                                _activeMenu._menuManager.StartFadingOff();
                            }

                            // Overwrites any earlier queued menu, so the last request before the
                            // handoff wins; with no menu up, the else branch switches at once
                            // instead.
                            _desiredMenu = menu;
                        } else {
                            _activeMenu = menu;

                            UpdateMenuBackground();
                            SetSelectedObject();

                            _activeMenu._menuManager.gameObject.SetActive(true);
                            _activeMenu._menuManager.StartFadingOn();
                        }
                    }
                } else {
                    if (menu == _activeMenu) {
                        if (!_activeMenu._menuManager.IsFadingOff()) {
                            _activeMenu._menuManager.StartFadingOff();
                        }
                    } else if (menu == _desiredMenu) {
                        _desiredMenu = null;
                    }
                }
            }
        }


        public void PushMenu(string menu) {
            // Pushes only when the named menu is the active one, and expects _activeMenu to be
            // set.
            if (_activeMenu._name == menu) {
                PushMenu();
            }
        }

        public void PushMenu() {
            if (_menuStack.Contains(_activeMenu)) {
                return;
            }

            // Fades the active menu off without queuing a successor, so Update clears _activeMenu
            // once it is off; Contains keeps a menu from being on the stack twice at once.
            _activeMenu._menuManager.StartFadingOff();
            _menuStack.Add(_activeMenu);
        }

        public void PopMenu() {
            if (_menuStack.Count == 0) {
                return;
            }

            int index = _menuStack.Count - 1;

            MenuType menu = _menuStack[index];
            _menuStack.RemoveAt(index);

            // Reopens the most recently pushed menu by name through SetMenuWanted, so it waits for
            // any active menu to fade off.
            SetMenuWanted(menu._name, true);
        }

        public void CloseAllMenus() {
            // Clearing the stack and the queued menu means nothing reopens; Update drops the
            // active menu once its fade-off completes.
            _menuStack.Clear();
            if ((_activeMenu != null) && !_activeMenu._menuManager.IsFadingOff()) {
                _activeMenu._menuManager.StartFadingOff();
            }

            _desiredMenu = null;
        }

        void UpdateMenuBackground() {
            if (_activeMenu != null) {
                // While a menu is active exactly one background shows, chosen by _frontEndMenu;
                // with no menu, neither shows.
                _frontEndBG.SetActive(_activeMenu._menuManager._frontEndMenu);
                _pauseMenuBG.SetActive(!_activeMenu._menuManager._frontEndMenu);
            } else {
                _frontEndBG.SetActive(false);
                _pauseMenuBG.SetActive(false);
            }
        }

        void SetSelectedObject() {
            if ((_activeMenu != null) && (_activeMenu._menuManager._defaultSelection != null)) {
                EventSystem.current.SetSelectedGameObject(_activeMenu._menuManager._defaultSelection);
            }
        }
    }
}
