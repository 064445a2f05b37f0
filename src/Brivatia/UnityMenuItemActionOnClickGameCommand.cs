/*
 * Turns a button click into one of a fixed set of menu or game commands, configured per button
 * with the names of this menu and another menu. Clicks do nothing unless the menu manager reports
 * an interactive active menu. Commands change which menus are wanted, optionally through the
 * manager's push and pop calls. Some then ask the app manager to restart, end or exit the game,
 * and most play a confirm or cancel sound.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

namespace brivatia
{
    public class UnityMenuItemActionOnClickGameCommand : UnityMenuItemActionOnClick
    {
        public enum eCommand
        {
            None,
            OpenOtherMenu,
            CloseThisMenu,
            PushThisMenuAndOpenOtherMenu,
            CloseThisMenuAndPopLastMenu,
            CloseThisMenuAndStartNewGame,
            ExitApplication,
            KillAllMenusAndExitCurrentGame,
            CloseThisMenuAndRestartGameFromLastReloadPoint,
            CloseThisMenuAndBringUpDebugReloadMenu,
            LoadGameAtSaveSlot,
            DevTestStat,
            DevTestAchievementUnlock,
        }

        public eCommand command;
        public string thisMenu;
        public string otherMenu;

        [ConditionalHide("command", (int)eCommand.LoadGameAtSaveSlot)]
        public int SaveGameSlotIndex;

        protected override void OnClick()
        {
            base.OnClick();

            // Every command is skipped when this reports false.
            if (AppManagerSomerville.singleton.unityMenuManager.ActiveMenuInteractive())
            {
                // None, and any command without a case here, does nothing.
                switch (command)
                {
                    case eCommand.OpenOtherMenu:
                        {
                            // Opens otherMenu; an empty name does nothing.
                            if (otherMenu.Length > 0)
                            {
                                AppManagerSomerville.singleton.unityMenuManager.SetMenuWanted(otherMenu, true);
                                GameAudioManager.PlayMenuConfirmSound();
                            }
                        }
                        break;

                    case eCommand.CloseThisMenu:
                        {
                            // An empty thisMenu skips both the close and the cancel sound.
                            if (thisMenu.Length > 0)
                            {
                                AppManagerSomerville.singleton.unityMenuManager.SetMenuWanted(thisMenu, false);
                                GameAudioManager.PlayMenuCancelSound();
                            }
                        }
                        break;

                    case eCommand.PushThisMenuAndOpenOtherMenu:
                        {
                            // Records thisMenu with PushMenu before opening otherMenu, and only
                            // thisMenu is checked for an empty name.
                            if (thisMenu.Length > 0)
                            {
                                AppManagerSomerville.singleton.unityMenuManager.PushMenu(thisMenu);
                                AppManagerSomerville.singleton.unityMenuManager.SetMenuWanted(otherMenu, true);
                                GameAudioManager.PlayMenuConfirmSound();
                            }
                        }
                        break;

                    case eCommand.CloseThisMenuAndPopLastMenu:
                        {
                            // Closes this menu first, then pops the menu last recorded through
                            // PushMenu.
                            AppManagerSomerville.singleton.unityMenuManager.SetMenuWanted(thisMenu, false);
                            AppManagerSomerville.singleton.unityMenuManager.PopMenu();

                            GameAudioManager.PlayMenuCancelSound();
                        }
                        break;

                    case eCommand.CloseThisMenuAndStartNewGame:
                        {
                            AppManagerSomerville.singleton.unityMenuManager.SetMenuWanted(thisMenu, false);
                            AppManagerSomerville.singleton.RequestRestartGame();
                            GameAudioManager.PlayMenuConfirmSound();
                        }
                        break;

                    case eCommand.CloseThisMenuAndRestartGameFromLastReloadPoint:
                        {
                            AppManagerSomerville.singleton.unityMenuManager.SetMenuWanted(thisMenu, false);
                            // Passes a null reload point name, whereas LoadGameAtSaveSlot passes
                            // the name stored in the save data.
                            AppManagerSomerville.singleton.RequestRestartGameFromReloadPoint(null, false);
                            GameAudioManager.PlayMenuConfirmSound();
                        }
                        break;

                    case eCommand.ExitApplication:
                        {
                            // Closes every menu, not only thisMenu, before the exit request.
                            AppManagerSomerville.singleton.unityMenuManager.CloseAllMenus();
                            AppManagerSomerville.singleton.RequestExitApplication();
                            GameAudioManager.PlayMenuConfirmSound();
                        }
                        break;

                    case eCommand.KillAllMenusAndExitCurrentGame:
                        {
                            AppManagerSomerville.singleton.unityMenuManager.CloseAllMenus();
                            AppManagerSomerville.singleton.RequestEndGame(true);
                            GameAudioManager.PlayMenuConfirmSound();
                            break;
                        }

                    case eCommand.CloseThisMenuAndBringUpDebugReloadMenu:
                        {
                            // Closes all menus and opens the debug level select menu, playing no
                            // sound.
                            AppManagerSomerville.singleton.unityMenuManager.CloseAllMenus();
                            DebugManager.singleton.OpenDebugLevelSelectMenu();
                        }
                        break;
                    
                    case eCommand.LoadGameAtSaveSlot:
                        {
                            AppManagerSomerville.singleton.unityMenuManager.CloseAllMenus();

                            // Menus are already closed at this point, so when no save is loaded,
                            // closing them is the only effect.
                            var saveManager = AppManagerSomerville.singleton.platformManager.GetSaveManager();

                            if (saveManager.HasSaveLoaded())
                            {
                                AppManagerSomerville.singleton.RequestRestartGameFromReloadPoint(saveManager.GetSaveData().reloadPointName, false);
                            }
                        }
                        break;
                    
                    case eCommand.DevTestStat:
                        {
                            string statId = "TEST_ID";
                            string statName = "TEST_NAME";

                            // Passes fixed id and name strings to the achievement manager's test
                            // call.
                            AppManagerSomerville.singleton.platformManager.GetAchievementManager().TestStat(statId, statName);
                        }
                        break;
                }
            }
        }
    }
}
