// Job 43: debug tools and debug UI - the DebugManager's script menu, hot keys and dialogs, and live-tuned variables.
using System.Collections.Generic;
using brivatia;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Command = brivatia.RuntimeDebugScriptDoGameCommand.eCommand;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class Job43DebugToolsTests
    {
        /// <summary>The app manager's DebugManager child as its prefab holds it (fps and temporary-text UI, the
        /// message parent, the dialog and message prefabs as assets, the menu's script list), set up the way
        /// AppManager.SetupDebugManager does; and the scene's EventSystem, which the menus deselect.</summary>
        static DebugManager AddDebugManager(params Command[] commands)
        {
            AppManagerSomerville app = AppManagerSomerville.singleton;
            app.appBuildSettings.allowDebugMenuAccessInBuild = true;
            GameObject go = new GameObject("DebugManager");
            go.SetActive(false);
            go.transform.SetParent(app.transform, false);
            DebugManager debug = go.AddComponent<DebugManager>();
            debug.fpsUI = Child(go, "FPS");
            debug.fpsUI.SetActive(false);
            debug.debugTempTextParent = Child(go, "TempText");
            debug.debugTempText = debug.debugTempTextParent.AddComponent<Text>();
            debug.DebugMessagesParent = Child(go, "Messages").transform;
            debug.plainWhiteTexture = new Texture2D(1, 1);
            debug.debugLogWindows = new List<DebugLogWindow>();
            debug.generalMessageDialogPrefab = NewDialogPrefab("MessageDialog");
            debug.errorMessageDialogPrefab = NewDialogPrefab("ErrorDialog");
            debug.runtimeDebugScripts = Child(go, "Scripts").AddComponent<RuntimeDebugScripts>();
            debug.runtimeDebugScripts.items = new List<RuntimeDebugScriptBase>();
            foreach (Command command in commands)
            {
                RuntimeDebugScriptDoGameCommand script = Child(debug.runtimeDebugScripts.gameObject, command.ToString()).AddComponent<RuntimeDebugScriptDoGameCommand>();
                script.command = command;
                script.shortDescription = command.ToString();
                debug.runtimeDebugScripts.items.Add(script);
            }
            debug.runtimeDebugScriptsNoGame = debug.runtimeDebugScripts;
            go.SetActive(true);
            debug.Initialise();
            debug.DebugOutputEnabled = true;
            new GameObject("EventSystem").AddComponent<EventSystem>();
            return debug;
        }

        static DebugMessageDialog NewDialogPrefab(string name)
        {
            GameObject root = PrefabAssets.Create(name);
            DebugMessageDialog dialog = root.AddComponent<DebugMessageDialog>();
            dialog.parent = root;
            dialog.titleTextUI = Child(root, "Title").AddComponent<Text>();
            dialog.bodyTextUI = Child(root, "Body").AddComponent<Text>();
            dialog.okButtonTextUI = Child(root, "Ok").AddComponent<Text>();
            return dialog;
        }

        static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        static void Press(BootedGame game, KeyCode key)
        {
            Input.SetKey(key, true);
            game.Frames(1);
            Input.SetKey(key, false);
            game.Frames(1);
        }

        [Fact]
        public void TheScriptMenuOpensOnItsKeyAndRunsTheSelectedCommands()
        {
            using (BootedGame game = new BootedGame())
            {
                DebugManager debug = AddDebugManager(Command.ShowFPS, Command.ToggleBreathingUnderwater);
                PlayerStatus status = AppManagerSomerville.singleton.gameStatus.currentPlayerStatus;
                bool couldDrown = status.playerCannotDrown;

                Press(game, debug.debugScriptSelectMenu);
                Assert.True(DebugManager.IsDebugRuntimeMenuActive);
                game.Frames(2);

                Press(game, KeyCode.Return);
                Assert.True(debug.DebugShowFPS);
                Assert.True(debug.fpsUI.activeSelf);

                Press(game, KeyCode.DownArrow);
                Press(game, KeyCode.Return);
                Assert.NotEqual(couldDrown, status.playerCannotDrown);

                Press(game, debug.debugScriptSelectMenu);
                Assert.False(DebugManager.IsDebugRuntimeMenuActive);
                Assert.Equal(1f, AppManagerSomerville.singleton.GetFrameTimeScale());
            }
        }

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
                AddDebugManager();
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
                AddDebugManager();
                List<DebugMessageDialog> shown = new List<DebugMessageDialog>();
                try
                {
                    shown.Add(DebugManager.PostErrorDialog("Broken", "Something broke"));
                    shown.Add(DebugManager.PostErrorDialog("Broken", "Something broke"));
                    shown.Add(DebugManager.PostErrorDialog("Broken", "Something broke"));
                    game.Frames(1);

                    Assert.Equal("Something broke", shown[0].bodyTextUI.text);
                    Assert.StartsWith("Something broke\n(This error has occurred multiple times", shown[1].bodyTextUI.text);
                    Assert.Null(shown[2]);
                    Assert.True(AppManagerSomerville.singleton.IsGamePlayPaused);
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
                        if (dialog)
                        {
                            DebugManager.KillDialog(dialog);
                        }
                    }
                }
            }
        }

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
                textObject.SetActive(false);
                ReflectedVariableText text = textObject.AddComponent<ReflectedVariableText>();
                text.uiText = textObject.AddComponent<Text>();
                text.owner = data.gameObject;
                text.variableName = variable;
                textObject.SetActive(true);
                game.Frames(1);

                Assert.Equal(string.Format(text.format, variable, shown), text.uiText.text);
            }
        }
    }
}
