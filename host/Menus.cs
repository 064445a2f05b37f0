// The game's menus, as its UI prefabs would hold them, in their plainest working form: the menu manager with its pages
// (a MenuType naming each MenuManager_Menu, which fades through its CanvasGroupFader and takes the controller through
// its UnityMenuCollection), each item doing a game command (UnityMenuItemActionOnClickGameCommand on a MenuButton,
// UnityMenuItemActionOnSliderGameValue on a MenuSlider), the front-end and pause backgrounds (blank), the event system
// the pages select in, and the front end that asks for the main menu. An item's name is its label; the items stand one
// row below the other, which the buttons' navigation follows.
using brivatia;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Command = brivatia.UnityMenuItemActionOnClickGameCommand.eCommand;
using GameValue = brivatia.UnityMenuItemActionOnSliderGameValue.eType;

namespace Host
{
    public static class Menus
    {
        public const string PauseMenu = "Pause";
        public const string OptionsMenu = "Options";
        public const string MainMenu = "MainMenu";
        public const string HotKeyMenu = "HotKeys";

        /// <summary>How long a page takes to fade on or off, in seconds.</summary>
        const float FadeTime = 0.25f;

        /// <summary>How long the main menu's photosensitivity warning stays up unless Return dismisses it, in seconds.</summary>
        const float WarningTime = 3f;

        /// <summary>The menu manager and its pages: Pause (Escape), Options (from Pause, back returns to it), the hot-key
        /// menu (M) and the front end's main menu.</summary>
        public static UnityMenuManager NewMenuManager(GameObject root)
        {
            GameObject go = BootAssets.Child(root, "UnityMenuManager");
            UnityMenuManager menus = go.AddComponent<UnityMenuManager>();
            menus._pauseGameControl = InputControllerSomerville.eControlType.PauseGame;
            menus._menuBackControl = InputControllerSomerville.eControlType.MenuCancel;
            menus._pauseMenuName = PauseMenu;
            menus._hotKeyMenuName = HotKeyMenu;
            menus._frontEndBG = Hidden(go, "FrontEndBackground");
            menus._pauseMenuBG = Hidden(go, "PauseBackground");
            GameObject events = BootAssets.Child(go, "EventSystem");
            events.AddComponent<EventSystem>();
            events.AddComponent<StandaloneInputModule>();

            MenuManager_Menu pause = NewPage(menus, PauseMenu, true);
            SelectFirst(pause, AddButton(pause, "Resume", Command.CloseThisMenu, PauseMenu, ""));
            AddButton(pause, "Restart", Command.CloseThisMenuAndRestartGameFromLastReloadPoint, PauseMenu, "");
            AddButton(pause, "Options", Command.PushThisMenuAndOpenOtherMenu, PauseMenu, OptionsMenu);
            AddButton(pause, "QuitToFrontEnd", Command.KillAllMenusAndExitCurrentGame, PauseMenu, "");

            MenuManager_Menu options = NewPage(menus, OptionsMenu, true);
            options._allowBack = true;
            SelectFirst(options, AddSlider(options, "MasterVolume", GameValue.MasterVolume));
            AddSlider(options, "SoundVolume", GameValue.SoundVolume);
            AddSlider(options, "MusicVolume", GameValue.MusicVolume);
            AddSlider(options, "Brightness", GameValue.GammaBrightness);
            AddButton(options, "Back", Command.CloseThisMenuAndPopLastMenu, OptionsMenu, "");

            MenuManager_Menu hotKeys = NewPage(menus, HotKeyMenu, true);
            SelectFirst(hotKeys, AddButton(hotKeys, "ReloadPoints", Command.CloseThisMenuAndBringUpDebugReloadMenu, HotKeyMenu, ""));
            AddButton(hotKeys, "Resume", Command.CloseThisMenu, HotKeyMenu, "");

            NewMainMenu(menus);
            return menus;
        }

        /// <summary>The front end's main menu: Continue (the saved reload point, shown once the save is further than the
        /// first one), New game and Exit, behind the photosensitivity warning. Its selection is MainMenuContinueGameCheck's.</summary>
        static void NewMainMenu(UnityMenuManager menus)
        {
            MenuManager_Menu page = NewPage(menus, MainMenu, false);
            page._frontEndMenu = true;
            MainMenuContinueGameCheck check = page.gameObject.AddComponent<MainMenuContinueGameCheck>();
            check._saveDataDefaultButton = AddButton(page, "Continue", Command.LoadGameAtSaveSlot, MainMenu, "");
            check._saveDataObject = check._saveDataDefaultButton.transform.parent.gameObject;
            check._saveDataObject.AddComponent<MainMenuSaveSlotData>().m_SaveSlotButton = check._saveDataDefaultButton;
            BootAssets.Child(check._saveDataDefaultButton.gameObject, "Label").AddComponent<Text>();
            check._noSaveDataDefaultButton = AddButton(page, "NewGame", Command.CloseThisMenuAndStartNewGame, MainMenu, "");
            AddButton(page, "Exit", Command.ExitApplication, MainMenu, "");

            Text noSave = BootAssets.Child(page.gameObject, "NoSaveData").AddComponent<Text>();
            noSave.text = "No saved game";
            check._noSaveDataObject = noSave.gameObject;
            GameObject warning = BootAssets.Child(page.gameObject, "PhotosensitivityWarning");
            warning.AddComponent<CanvasGroup>();
            check._epilepsyWarningFader = NewFader(warning);
            check._epilepsyWarningFader._fadeTimer = FadeTime;
            check._epilepsyWarningFader._fadeTargetTime = FadeTime;
            check._maxWarningTime = WarningTime;
        }

        /// <summary>The front end the app manager brings up when a game ends to it: it asks for the main menu.</summary>
        public static AppFrontEndSomerville NewFrontEnd()
        {
            GameObject root = PrefabAssets.Create("AppFrontEnd");
            AppFrontEndSomerville frontEnd = root.AddComponent<AppFrontEndSomerville>();
            frontEnd.menuName = MainMenu;
            frontEnd.visualsParent = Hidden(root, "Visuals");
            return frontEnd;
        }

        /// <summary>A page, hidden until the menu manager opens it, named on the menu manager.</summary>
        static MenuManager_Menu NewPage(UnityMenuManager menus, string name, bool pausesGame)
        {
            GameObject go = Hidden(menus.gameObject, name);
            go.AddComponent<CanvasGroup>();
            NewFader(go);
            MenuManager_Menu page = go.AddComponent<MenuManager_Menu>();
            page._pauseGameWhenActive = pausesGame;
            go.AddComponent<UnityMenuCollection>();
            menus._menuTypes.Add(new MenuType { _name = name, _menuManager = page });
            return page;
        }

        static CanvasGroupFader NewFader(GameObject go)
        {
            CanvasGroupFader fader = go.AddComponent<CanvasGroupFader>();
            fader._fadeCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            fader._fadeTime = FadeTime;
            return fader;
        }

        /// <summary>The control a page selects when it opens, and its collection starts from.</summary>
        static void SelectFirst(MenuManager_Menu page, Selectable first)
        {
            page._defaultSelection = first.gameObject;
            page.GetComponent<UnityMenuCollection>().defaultSelectedGameObject = first;
        }

        /// <summary>An item in the next row: the object holding its action, with the control below it.</summary>
        static GameObject NewItem(MenuManager_Menu page, string name)
        {
            GameObject item = BootAssets.Child(page.gameObject, name);
            item.transform.localPosition = new Vector3(0f, -page.transform.childCount, 0f);
            return item;
        }

        static MenuButton AddButton(MenuManager_Menu page, string name, Command command, string thisMenu, string otherMenu)
        {
            GameObject item = NewItem(page, name);
            UnityMenuItemActionOnClickGameCommand action = item.AddComponent<UnityMenuItemActionOnClickGameCommand>();
            action.command = command;
            action.thisMenu = thisMenu;
            action.otherMenu = otherMenu;
            action.button = BootAssets.Child(item, "Button").AddComponent<MenuButton>();
            return action.button;
        }

        static MenuSlider AddSlider(MenuManager_Menu page, string name, GameValue type)
        {
            GameObject item = NewItem(page, name);
            UnityMenuItemActionOnSliderGameValue action = item.AddComponent<UnityMenuItemActionOnSliderGameValue>();
            action.type = type;
            action.button = BootAssets.Child(item, "Slider").AddComponent<MenuSlider>();
            return action.button;
        }

        static GameObject Hidden(GameObject parent, string name)
        {
            GameObject go = BootAssets.Child(parent, name);
            go.SetActive(false);
            return go;
        }

        /// <summary>The page showing (its object active), or null.</summary>
        public static MenuType OpenMenu()
        {
            foreach (MenuType t in AppManagerSomerville.singleton.unityMenuManager._menuTypes)
            {
                if (t._menuManager.gameObject.activeSelf)
                {
                    return t;
                }
            }
            return null;
        }

        /// <summary>The open menu, the item whose control the event system holds selected, and the active reload point.</summary>
        public static string Status()
        {
            MenuType open = OpenMenu();
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            string item = selected != null && selected.activeInHierarchy ? selected.transform.parent.name : "nothing";
            string reloadPoint = AppManagerSomerville.singleton.GetActiveReloadPointName();
            return "menu " + (open != null ? open._name + ", selected " + item : "none")
                + ", reload point " + (string.IsNullOrEmpty(reloadPoint) ? "none" : reloadPoint);
        }

        /// <summary>Clicks an item of the open menu as a pointer would (its button's onClick); false unless that menu is
        /// open and takes input.</summary>
        public static bool Click(string menu, string item)
        {
            MenuType open = OpenMenu();
            if (open == null || open._name != menu || !AppManagerSomerville.singleton.unityMenuManager.ActiveMenuInteractive())
            {
                return false;
            }
            open._menuManager.transform.Find(item).GetComponentInChildren<Button>().onClick.Invoke();
            return true;
        }
    }
}
