// Menus, options screens and on-screen UI: the start's pause menu, menu stacking and volume slider, the screen
// fade, and the credits read from the game's Resources.
using System.Collections.Generic;
using System.Reflection;
using brivatia;
using Host;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Tests in this collection run one after another, since they share static state: the game's
    /// singleton, Input keys and Time.timeScale.
    /// </summary>
    [Collection("Player loop")]
    public class MenusTests
    {
        /// <summary>A page of the start's menu manager.</summary>
        static MenuManager_Menu Page(string name)
        {
            // Menus are looked up by their type name on the menu manager.
            return AppManagerSomerville.singleton.unityMenuManager.FindMenuType(name)._menuManager;
        }

        /// <summary>
        /// Holds the key down for one frame, then up for one. The release frame lets a later Press
        /// of the same key count as a new press. Each Press costs two frames.
        /// </summary>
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
            // DeclaredOnly returns only fields declared on that exact type, so each base type is
            // searched in turn to reach fields declared higher up.
            for (System.Type t = target.GetType(); f == null && t != null; t = t.BaseType)
            {
                f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            }
            // f is null if no type in the chain declares the field, so a misspelt name fails here.
            f.SetValue(target, value);
        }

        /// <summary>
        /// Builds a Wwise reference that carries only a name, set by reflection, so the test can
        /// look it up by that name later.
        /// </summary>
        static T Wwise<T>(string name) where T : AK.Wwise.BaseType, new()
        {
            T reference = new T();
            SetField(reference, "objectName", name);
            return reference;
        }

        static BootedGame FadedInGame()
        {
            BootedGame game = new BootedGame();
            // Each test starts from a screen fully faded in, so fade and menu state are known
            // before any input.
            Assert.True(game.host.RunUntil(() => AppManagerSomerville.singleton.screenFadeManager.IsCompletelyFadedIn(), 300));
            return game;
        }

        [Fact]
        public void PauseKeyOpensThePauseMenuAndItsResumeEntryClosesItAndResumesTheGame()
        {
            using (BootedGame game = FadedInGame())
            {
                // Gives the pause event a name, so its posting can be checked below.
                SetField(AppManagerSomerville.singleton.audioManager, "PauseGameEvent", Wwise<AK.Wwise.Event>("Pause_All"));
                MenuManager_Menu pause = Page(Menus.PauseMenu);

                Press(game, KeyCode.Escape);
                // The 20 frames let the menu's show transition finish; the next assert expects
                // full alpha.
                game.Frames(20);
                Assert.True(pause.gameObject.activeSelf);
                Assert.Equal(1f, pause.GetComponent<CanvasGroup>().alpha);
                Assert.True(AppManagerSomerville.singleton.IsGamePlayPaused);
                Assert.Equal(0f, Time.timeScale);
                Assert.Contains(AkSoundEngine.PostedEvents, p => p.EventName == "Pause_All");

                // LeftControl confirms the selected entry, which is Resume when the pause menu has
                // just opened.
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
                MenuManager_Menu pause = Page(Menus.PauseMenu);
                MenuManager_Menu options = Page(Menus.OptionsMenu);
                Press(game, KeyCode.Escape);
                game.Frames(20);

                // Two steps down select the options entry. This depends on the order of the pause
                // menu's entries.
                Press(game, KeyCode.DownArrow);
                Press(game, KeyCode.DownArrow);
                Press(game, KeyCode.LeftControl);
                // Right after the confirm, the pause menu is still shown and options is not yet.
                // Switching takes frames.
                Assert.True(pause.gameObject.activeSelf);
                Assert.False(options.gameObject.activeSelf);
                game.Frames(40);
                Assert.False(pause.gameObject.activeSelf);
                Assert.True(options.gameObject.activeSelf);
                // The game stays paused while options sits on top of the pause menu.
                Assert.True(AppManagerSomerville.singleton.IsGamePlayPaused);

                // Escape acts as back: it pops options and the pause menu it replaced comes back.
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
                // The RTPC is named so its value can be read back by the same ID below.
                SetField(audio, "MasterVolume", Wwise<AK.Wwise.RTPC>("Master_Volume"));
                PlatformSaveManager save = AppManagerSomerville.singleton.platformManager.GetSaveManager();
                // Set before the menu opens, so the slider starts from the saved value.
                save.GetSaveData().masterVolume = 0.5f;

                // Passing true includes inactive children, which is needed because the options
                // menu isn't shown yet.
                MenuSlider slider = Page(Menus.OptionsMenu).transform.Find("MasterVolume").GetComponentInChildren<MenuSlider>(true);
                // A UnityMenuControl naming the options menu opens it directly, without going
                // through the pause menu.
                new GameObject("OpenOptions").AddComponent<UnityMenuControl>().menu = Menus.OptionsMenu;
                game.Frames(20);
                Assert.Equal(0.5f, slider.value);

                // One step right moves the slider by 0.1: 0.5 becomes 0.6.
                Press(game, KeyCode.D);
                game.Frames(2);

                // Compared to 4 decimal places, since 0.5 + 0.1 in float isn't exactly 0.6.
                Assert.Equal(0.6f, slider.value, 4);
                Assert.Equal(0.6f, save.GetSaveData().masterVolume, 4);
                Assert.Equal(0.6f, audio.userMasterVolume, 4);
                float value;
                // Global scope: no game object and playing ID 0. The type is passed by ref and may
                // be rewritten.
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
                // A State is identified by its group as well as its name, and GetState below
                // queries by group ID.
                SetField(audio.fadeOutState, "groupName", "Screen_Fade_State");
                ScreenFadeManager fade = AppManagerSomerville.singleton.screenFadeManager;
                Image overlay = fade.screenOverlayImage;
                // The overlay is hidden while the screen is fully faded in.
                Assert.False(overlay.gameObject.activeSelf);

                // The numbers assume 60 frames a second. 15 frames is 0.25 s, half of the 0.5 s
                // fade, so alpha and the RTPC are near 0.5.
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

                // That makes 35 frames in all, past the 30 the fade takes.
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
                // The credits text starts hidden. The asserts below track its fade in and out.
                text.alpha = 0f;
                CreditSystem credits = root.AddComponent<CreditSystem>();
                credits.m_StartCreditsEvent = EventManager.CreateEventData("StartEndCredits");
                credits.m_StopCreditsEvent = EventManager.CreateEventData("SkipEndCredits");
                credits.m_CreditsGroupObj = group;
                credits.m_HeaderTemplate = BootAssets.Child(root, "HeaderTemplate");
                credits.m_HeaderTemplate.AddComponent<RectTransform>();
                credits.m_HeaderTemplate.AddComponent<TextMeshProUGUI>();
                credits.m_NameTemplate = BootAssets.Child(root, "NameTemplate");
                credits.m_NameTemplate.AddComponent<RectTransform>();
                credits.m_NameTemplate.AddComponent<TextMeshProUGUI>();
                credits.m_TextFadeAppearDuration = 0.5f;
                credits.m_TextFadeDisappearDuration = 0.25f;
                credits.m_BackgroundFadeToBlackDuration = 0.5f;
                credits.m_BackgroundFadeToGameDuration = 0.25f;
                root.SetActive(true);
                game.Frames(2);
                // Credit lines are built from the templates into the group when the system starts.
                // A non-empty result shows the credits were read.
                Assert.NotEmpty(group.GetComponentsInChildren<TMP_Text>());
                // The asserts below read this same list object. They depend on SetActionsAllowed
                // keeping it, not a copy.
                List<PlayerStatus.ePlayerAction> allowed = new List<PlayerStatus.ePlayerAction> { PlayerStatus.ePlayerAction.PlayerInput, PlayerStatus.ePlayerAction.MoveAround };
                AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.SetActionsAllowed(allowed);

                EventManager.FireEvent(root, credits.m_StartCreditsEvent);
                game.Frames(40);
                Assert.Equal(1f, text.alpha);
                Assert.True(AppManagerSomerville.singleton.screenFadeManager.IsCompletelyFadedOut());
                // While the credits run, the player loses input and movement.
                Assert.DoesNotContain(PlayerStatus.ePlayerAction.PlayerInput, allowed);
                Assert.DoesNotContain(PlayerStatus.ePlayerAction.MoveAround, allowed);

                EventManager.FireEvent(root, credits.m_StopCreditsEvent);
                // 30 frames is 0.5 s, enough for both 0.25 s stop fades even if they run one after
                // the other.
                game.Frames(30);
                Assert.Equal(0f, text.alpha);
                Assert.True(AppManagerSomerville.singleton.screenFadeManager.IsCompletelyFadedIn());
                Assert.Contains(PlayerStatus.ePlayerAction.PlayerInput, allowed);
                Assert.Contains(PlayerStatus.ePlayerAction.MoveAround, allowed);
            }
        }

        /// <summary>An in-game prompt that ends on its timer (no hide range, not finished by it) shows for its whole time
        /// again when the player comes back in range.</summary>
        [Fact]
        public void TimedPromptShowsForItsWholeTimeAgainWhenThePlayerComesBack()
        {
            using (BootedGame game = FadedInGame())
            {
                Vector3 away = game.Player.transform.position;
                Vector3 spot = away + new Vector3(0f, 0f, 30f);
                GameObject go = new GameObject("JumpPrompt");
                // Inactive until configured, so the prompt starts with these settings.
                go.SetActive(false);
                go.transform.position = spot;
                GameObject text = new GameObject("Text");
                text.transform.SetParent(go.transform, false);
                InGamePromptBase prompt = go.AddComponent<InGamePromptBase>();
                prompt.enabledWhenActive = text;
                prompt.activationStyle = InGamePromptBase.eActivationStyle.ActiveWhenPlayerComesInRange;
                // Zero means no hide range. Leaving range doesn't hide the prompt; only the timer
                // does.
                prompt.hideRange = 0f;
                prompt.deactivationStyle = InGamePromptBase.eDeactivationStyle.OnTimer;
                prompt.timeLimit = 1f;
                prompt.disableAfterUse = false;
                go.SetActive(true);
                game.Frames(2);
                // The player is 30 m away, out of range.
                Assert.False(text.activeSelf);

                game.Player.transform.position = spot;
                game.Frames(2);
                Assert.True(text.activeSelf);
                game.Player.transform.position = away;
                // 70 frames is longer than the 1 s (60 frame) time limit, so the timer has run
                // out.
                game.Frames(70);
                Assert.False(text.activeSelf);

                game.Player.transform.position = spot;
                game.Frames(1);
                // 30 frames is half the time limit. Staying shown throughout proves the timer
                // restarted rather than staying expired.
                for (int frame = 0; frame < 30; frame++)
                {
                    game.Frames(1);
                    Assert.True(text.activeSelf);
                }
            }
        }
    }
}
