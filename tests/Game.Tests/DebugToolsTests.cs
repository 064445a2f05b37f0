// Debug tools and debug UI - the DebugManager's script menu, hot keys and dialogs, and live-tuned variables.
using System.Collections.Generic;
using brivatia;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Command = brivatia.RuntimeDebugScriptDoGameCommand.eCommand;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class DebugToolsTests
    {
        /// <summary>
        /// One frame with the key down and one with it up, so the key reads as pressed and then
        /// released. Every press takes two frames.
        /// </summary>
        static void Press(BootedGame game, KeyCode key)
        {
            Input.SetKey(key, true);
            game.Frames(1);
            Input.SetKey(key, false);
            game.Frames(1);
        }

        /// <summary>The row of a command in the start's script menu, counted from the first script.</summary>
        static int Row(DebugManager debug, Command command)
        {
            // Every script in the menu is cast to RuntimeDebugScriptDoGameCommand, so a script of
            // any other type throws here. A command that isn't listed gives -1.
            return debug.runtimeDebugScripts.items.FindIndex(s => ((RuntimeDebugScriptDoGameCommand)s).command == command);
        }

        /// <summary>
        /// Zero or a negative count presses nothing.
        /// </summary>
        static void PressDown(BootedGame game, int times)
        {
            for (int i = 0; i < times; i++)
            {
                Press(game, KeyCode.DownArrow);
            }
        }

        [Fact]
        public void TheScriptMenuOpensOnItsKeyAndRunsTheSelectedCommands()
        {
            using (BootedGame game = new BootedGame())
            {
                DebugManager debug = DebugManager.singleton;
                PlayerStatus status = AppManagerSomerville.singleton.gameStatus.currentPlayerStatus;
                bool couldDrown = status.playerCannotDrown;

                Press(game, debug.debugScriptSelectMenu);
                Assert.True(DebugManager.IsDebugRuntimeMenuActive);
                game.Frames(2);

                Assert.False(status.IsPrimaryPowerOwned);
                // The menu starts on the first script, so this many presses lands on the command's
                // own row. Later moves are counted from the row before. They only work while
                // ShowFPS sits below GivePlayerThePowers, and ToggleBreathingUnderwater sits below
                // ShowFPS. A negative difference would press nothing and run the wrong row.
                PressDown(game, Row(debug, Command.GivePlayerThePowers));
                Press(game, KeyCode.Return);
                Assert.True(status.IsPrimaryPowerOwned && status.IsSecondaryPowerOwned && status.IsComboPowerOwned);

                PressDown(game, Row(debug, Command.ShowFPS) - Row(debug, Command.GivePlayerThePowers));
                Press(game, KeyCode.Return);
                Assert.True(debug.DebugShowFPS);
                Assert.True(debug.fpsUI.activeSelf);

                PressDown(game, Row(debug, Command.ToggleBreathingUnderwater) - Row(debug, Command.ShowFPS));
                Press(game, KeyCode.Return);
                // This is compared with the value read before the menu opened, so it holds
                // whichever way the toggle starts.
                Assert.NotEqual(couldDrown, status.playerCannotDrown);

                Press(game, debug.debugScriptSelectMenu);
                Assert.False(DebugManager.IsDebugRuntimeMenuActive);
                // Closing the menu must leave the frame time scale back at 1.
                Assert.Equal(1f, AppManagerSomerville.singleton.GetFrameTimeScale());
            }
        }

        /// <summary>
        /// Each row gives the expected scale, then the keys to press in order. A scale of 0 is the
        /// only expected value that also means paused.
        /// </summary>
        [Theory]
        [InlineData(0.125f, KeyCode.Alpha3, KeyCode.DownArrow)]
        [InlineData(0f, KeyCode.Alpha3, KeyCode.DownArrow, KeyCode.DownArrow)]
        [InlineData(0.125f, KeyCode.Alpha0, KeyCode.UpArrow)]
        [InlineData(8f, KeyCode.Alpha2, KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.UpArrow)]
        [InlineData(1f, KeyCode.Alpha2, KeyCode.Alpha1)]
        public void GameSpeedHotKeysStepWithinTheirRange(float expected, params KeyCode[] keys)
        {
            using (BootedGame game = new BootedGame())
            {
                foreach (KeyCode key in keys)
                {
                    Press(game, key);
                }

                Assert.Equal(expected, AppManagerSomerville.singleton.GetFrameTimeScale());
                Assert.Equal(expected == 0f, AppManagerSomerville.singleton.IsGamePlayPaused);
            }
        }

        [Fact]
        public void AnErrorDialogPausesTheGameAndRepeatsAreReportedOnceMore()
        {
            using (BootedGame game = new BootedGame())
            {
                List<DebugMessageDialog> shown = new List<DebugMessageDialog>();
                // The finally block closes any dialog still up even when an assertion fails.
                try
                {
                    // Posting the same dialog three times shows the plain body the first time. The
                    // second shows it with the repeat note appended. The third gets no dialog at
                    // all, so it returns null.
                    shown.Add(DebugManager.PostErrorDialog("Broken", "Something broke"));
                    shown.Add(DebugManager.PostErrorDialog("Broken", "Something broke"));
                    shown.Add(DebugManager.PostErrorDialog("Broken", "Something broke"));
                    game.Frames(1);

                    Assert.Equal("Something broke", shown[0].bodyTextUI.text);
                    Assert.StartsWith("Something broke\n(This error has occurred multiple times", shown[1].bodyTextUI.text);
                    Assert.Null(shown[2]);
                    Assert.True(AppManagerSomerville.singleton.IsGamePlayPaused);
                    // While the error dialog is up, Unity's own time scale is held at 0, not just
                    // the game's pause flag.
                    Assert.Equal(0f, Time.timeScale);

                    // The dialogs' skip button closes them all, and play goes on.
                    Input.SetButton("Fire1", true);
                    game.Frames(1);
                    Input.SetButton("Fire1", false);
                    game.Frames(1);
                    Assert.False(DebugManager.AnyDebugDialogActive);
                    Assert.False(AppManagerSomerville.singleton.IsGamePlayPaused);
                }
                finally
                {
                    foreach (DebugMessageDialog dialog in shown)
                    {
                        // Unity's bool test is false for the null third entry and for dialogs
                        // already destroyed by the skip button, so each dialog is killed at most
                        // once.
                        if (dialog)
                        {
                            DebugManager.KillDialog(dialog);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A "[field]" suffix reads a field and "[prop]" a property of a component on the owner. A
        /// field left unset shows 0. So does a name with no suffix, even though inGamePeriod is
        /// 2.5.
        /// </summary>
        [Theory]
        [InlineData("inGamePeriod[field]", 2.5f)]
        [InlineData("intensity[prop]", 3f)]
        [InlineData("waitForGameVisible[field]", 0f)]
        [InlineData("inGamePeriod", 0f)]
        public void ReflectedVariablesShowTheNamedFloatOfTheirOwner(string variable, float shown)
        {
            using (BootedGame game = new BootedGame())
            {
                SoakTestData data = new GameObject("SoakData").AddComponent<SoakTestData>();
                data.inGamePeriod = 2.5f;
                data.gameObject.AddComponent<Light>().intensity = 3f;
                GameObject textObject = new GameObject("Tuning");
                // The object stays inactive until uiText, owner and variableName are set, because
                // Unity defers a new component's Awake and OnEnable until its object is active.
                textObject.SetActive(false);
                ReflectedVariableText text = textObject.AddComponent<ReflectedVariableText>();
                text.uiText = textObject.AddComponent<Text>();
                text.owner = data.gameObject;
                text.variableName = variable;
                textObject.SetActive(true);
                game.Frames(1);

                // The expected text is built with the component's own format string, with the name
                // as {0} and the value as {1}, so the test doesn't fix the wording.
                Assert.Equal(string.Format(text.format, variable, shown), text.uiText.text);
            }
        }
    }
}
