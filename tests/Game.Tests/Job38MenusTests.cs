// Job 38, menus, options screens and on-screen UI: the pause menu, menu stacking, the volume slider and the screen fade.
using System.Collections.Generic;
using System.Reflection;
using brivatia;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class Job38MenusTests
    {
        /// <summary>A menu page as the game's menu prefabs hold one: a fading canvas group with a menu collection.</summary>
        static MenuManager_Menu NewMenu(string name, bool pausesGame)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.AddComponent<CanvasGroup>();
            CanvasGroupFader fader = go.AddComponent<CanvasGroupFader>();
            fader._fadeCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            fader._fadeTime = 0.25f;
            MenuManager_Menu menu = go.AddComponent<MenuManager_Menu>();
            menu._pauseGameWhenActive = pausesGame;
            menu._allowBack = true;
            go.AddComponent<UnityMenuCollection>();

            UnityMenuManager menus = AppManagerSomerville.singleton.unityMenuManager;
            menus._menuTypes.Add(new MenuType { _name = name, _menuManager = menu });
            if (menus._frontEndBG == null)
            {
                menus._frontEndBG = new GameObject("FrontEndBackground");
                menus._pauseMenuBG = new GameObject("PauseBackground");
            }
            return menu;
        }

        /// <summary>A menu entry: the item object with its action, and its button below it.</summary>
        static UnityMenuItemActionOnClickGameCommand AddButton(MenuManager_Menu menu, string name, float y, UnityMenuItemActionOnClickGameCommand.eCommand command, string thisMenu, string otherMenu)
        {
            GameObject item = BootAssets.Child(menu.gameObject, name);
            item.transform.localPosition = new Vector3(0f, y, 0f);
            UnityMenuItemActionOnClickGameCommand action = item.AddComponent<UnityMenuItemActionOnClickGameCommand>();
            action.command = command;
            action.thisMenu = thisMenu;
            action.otherMenu = otherMenu;
            MenuButton button = BootAssets.Child(item, "Button").AddComponent<MenuButton>();
            action.button = button;
            return action;
        }

        static void Press(BootedGame game, KeyCode key)
        {
            Input.SetKey(key, true);
            game.Frames(1);
            Input.SetKey(key, false);
            game.Frames(1);
        }

        static void SetField(object target, string field, object value)
        {
            FieldInfo f = null;
            for (System.Type t = target.GetType(); f == null && t != null; t = t.BaseType)
            {
                f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            }
            f.SetValue(target, value);
        }

        static T Wwise<T>(string name) where T : AK.Wwise.BaseType, new()
        {
            T reference = new T();
            SetField(reference, "objectName", name);
            return reference;
        }

        static BootedGame FadedInGame()
        {
            BootedGame game = new BootedGame();
            Assert.True(game.host.RunUntil(() => AppManagerSomerville.singleton.screenFadeManager.IsCompletelyFadedIn(), 300));
            return game;
        }

        [Fact]
        public void PauseKeyOpensThePauseMenuAndItsResumeEntryClosesItAndResumesTheGame()
        {
            using (BootedGame game = FadedInGame())
            {
                SetField(AppManagerSomerville.singleton.audioManager, "PauseGameEvent", Wwise<AK.Wwise.Event>("Pause_All"));
                MenuManager_Menu pause = NewMenu("Pause", true);
                AddButton(pause, "Resume", 0f, UnityMenuItemActionOnClickGameCommand.eCommand.CloseThisMenu, "Pause", "");
                AppManagerSomerville.singleton.unityMenuManager._pauseMenuName = "Pause";

                Press(game, KeyCode.Escape);
                game.Frames(20);
                Assert.True(pause.gameObject.activeSelf);
                Assert.Equal(1f, pause.GetComponent<CanvasGroup>().alpha);
                Assert.True(AppManagerSomerville.singleton.IsGamePlayPaused);
                Assert.Equal(0f, Time.timeScale);
                Assert.Contains(AkSoundEngine.PostedEvents, p => p.EventName == "Pause_All");

                Press(game, KeyCode.LeftControl);
                game.Frames(20);
                Assert.False(pause.gameObject.activeSelf);
                Assert.False(AppManagerSomerville.singleton.IsGamePlayPaused);
                Assert.Equal(1f, Time.timeScale);
            }
        }

        [Fact]
        public void MenuPushedForAnotherComesBackOnBackAndOnlyOneMenuShowsAtATime()
        {
            using (BootedGame game = FadedInGame())
            {
                MenuManager_Menu pause = NewMenu("Pause", true);
                AddButton(pause, "Options", 0f, UnityMenuItemActionOnClickGameCommand.eCommand.PushThisMenuAndOpenOtherMenu, "Pause", "Options");
                MenuManager_Menu options = NewMenu("Options", true);
                AddButton(options, "Done", 0f, UnityMenuItemActionOnClickGameCommand.eCommand.None, "", "");
                AppManagerSomerville.singleton.unityMenuManager._pauseMenuName = "Pause";
                Press(game, KeyCode.Escape);
                game.Frames(20);

                Press(game, KeyCode.LeftControl);
                Assert.True(pause.gameObject.activeSelf);
                Assert.False(options.gameObject.activeSelf);
                game.Frames(40);
                Assert.False(pause.gameObject.activeSelf);
                Assert.True(options.gameObject.activeSelf);
                Assert.True(AppManagerSomerville.singleton.IsGamePlayPaused);

                Press(game, KeyCode.Escape);
                game.Frames(40);
                Assert.True(pause.gameObject.activeSelf);
                Assert.False(options.gameObject.activeSelf);
            }
        }

        [Fact]
        public void MasterVolumeSliderStepsWithTheControllerIntoTheSaveAndTheSoundEngine()
        {
            using (BootedGame game = FadedInGame())
            {
                AudioManager audio = AppManagerSomerville.singleton.audioManager;
                SetField(audio, "MasterVolume", Wwise<AK.Wwise.RTPC>("Master_Volume"));
                PlatformSaveManager save = AppManagerSomerville.singleton.platformManager.GetSaveManager();
                save.GetSaveData().masterVolume = 0.5f;

                MenuManager_Menu options = NewMenu("Options", false);
                AddButton(options, "Back", 0f, UnityMenuItemActionOnClickGameCommand.eCommand.CloseThisMenu, "Options", "");
                GameObject item = BootAssets.Child(options.gameObject, "MasterVolume");
                item.transform.localPosition = new Vector3(0f, -1f, 0f);
                UnityMenuItemActionOnSliderGameValue volume = item.AddComponent<UnityMenuItemActionOnSliderGameValue>();
                volume.type = UnityMenuItemActionOnSliderGameValue.eType.MasterVolume;
                MenuSlider slider = BootAssets.Child(item, "Slider").AddComponent<MenuSlider>();
                volume.button = slider;
                new GameObject("OpenOptions").AddComponent<UnityMenuControl>().menu = "Options";
                game.Frames(20);
                Assert.Equal(0.5f, slider.value);

                Press(game, KeyCode.S);
                Press(game, KeyCode.D);
                game.Frames(2);

                Assert.Equal(0.6f, slider.value, 4);
                Assert.Equal(0.6f, save.GetSaveData().masterVolume, 4);
                Assert.Equal(0.6f, audio.userMasterVolume, 4);
                float value;
                int type = (int)AkRTPCValue_type.RTPCValue_Global;
                AkSoundEngine.GetRTPCValue(AkSoundEngine.GetIDFromString("Master_Volume"), null, 0, out value, ref type);
                Assert.Equal(0.6f, value, 4);
            }
        }

        [Fact]
        public void FadeOutCoversTheScreenOverItsPeriodAndTellsTheSoundEngineTheFadeAmount()
        {
            using (BootedGame game = FadedInGame())
            {
                AudioManager audio = AppManagerSomerville.singleton.audioManager;
                audio.fadeAmountParameter = Wwise<AK.Wwise.RTPC>("Screen_Fade");
                audio.fadeOutState = Wwise<AK.Wwise.State>("Faded_Out");
                SetField(audio.fadeOutState, "groupName", "Screen_Fade_State");
                ScreenFadeManager fade = AppManagerSomerville.singleton.screenFadeManager;
                Image overlay = fade.screenOverlayImage;
                Assert.False(overlay.gameObject.activeSelf);

                fade.RequestFade(true, 0.5f);
                game.Frames(15);
                Assert.True(overlay.gameObject.activeSelf);
                Assert.InRange(overlay.color.a, 0.4f, 0.6f);
                float value;
                int type = (int)AkRTPCValue_type.RTPCValue_Global;
                AkSoundEngine.GetRTPCValue(AkSoundEngine.GetIDFromString("Screen_Fade"), null, 0, out value, ref type);
                Assert.InRange(value, 0.4f, 0.6f);
                uint state;
                AkSoundEngine.GetState(AkSoundEngine.GetIDFromString("Screen_Fade_State"), out state);
                Assert.Equal(AkSoundEngine.GetIDFromString("Faded_Out"), state);

                game.Frames(20);
                Assert.True(fade.IsCompletelyFadedOut());
                Assert.Equal(1f, overlay.color.a);
            }
        }
        [Fact]
        public void CreditsEventFadesTheCreditsInOverTheBlackenedGameAndTheStopEventHandsBackControl()
        {
            using (BootedGame game = FadedInGame())
            {
                GameObject root = new GameObject("EndCredits");
                root.SetActive(false);
                GameObject group = BootAssets.Child(root, "CreditsGroup");
                group.AddComponent<RectTransform>();
                CanvasGroup text = group.AddComponent<CanvasGroup>();
                text.alpha = 0f;
                CreditSystem credits = root.AddComponent<CreditSystem>();
                credits.m_StartCreditsEvent = EventManager.CreateEventData("StartEndCredits");
                credits.m_StopCreditsEvent = EventManager.CreateEventData("SkipEndCredits");
                credits.m_CreditsGroupObj = group;
                credits.m_HeaderTemplate = BootAssets.Child(root, "HeaderTemplate");
                credits.m_HeaderTemplate.AddComponent<RectTransform>();
                credits.m_NameTemplate = BootAssets.Child(root, "NameTemplate");
                credits.m_NameTemplate.AddComponent<RectTransform>();
                credits.m_TextFadeAppearDuration = 0.5f;
                credits.m_TextFadeDisappearDuration = 0.25f;
                credits.m_BackgroundFadeToBlackDuration = 0.5f;
                credits.m_BackgroundFadeToGameDuration = 0.25f;
                root.SetActive(true);
                game.Frames(2);
                List<PlayerStatus.ePlayerAction> allowed = new List<PlayerStatus.ePlayerAction> { PlayerStatus.ePlayerAction.PlayerInput, PlayerStatus.ePlayerAction.MoveAround };
                AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.SetActionsAllowed(allowed);

                EventManager.FireEvent(root, credits.m_StartCreditsEvent);
                game.Frames(40);
                Assert.Equal(1f, text.alpha);
                Assert.True(AppManagerSomerville.singleton.screenFadeManager.IsCompletelyFadedOut());
                Assert.DoesNotContain(PlayerStatus.ePlayerAction.PlayerInput, allowed);
                Assert.DoesNotContain(PlayerStatus.ePlayerAction.MoveAround, allowed);

                EventManager.FireEvent(root, credits.m_StopCreditsEvent);
                game.Frames(30);
                Assert.Equal(0f, text.alpha);
                Assert.True(AppManagerSomerville.singleton.screenFadeManager.IsCompletelyFadedIn());
                Assert.Contains(PlayerStatus.ePlayerAction.PlayerInput, allowed);
                Assert.Contains(PlayerStatus.ePlayerAction.MoveAround, allowed);
            }
        }
    }
}
