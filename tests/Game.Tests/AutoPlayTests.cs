// Automated play-throughs - AutoPlayManager running scripted content, and the soak and performance clients' guards.
using System.Collections.Generic;
using brivatia;
using UnityEngine;
using Xunit;
using Action = brivatia.AutoPlayCommand.eAction;
using Control = brivatia.InputControllerSomerville.eControlType;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class AutoPlayTests
    {
        /// <summary>An auto-play content prefab: one section started at reloadPoint, holding its steps in order
        /// (each step an action held for its period).</summary>
        static AutoPlayContent NewContent(string name, GameProgressionReloadPoint reloadPoint, params (Action action, float period)[] steps)
        {
            GameObject root = PrefabAssets.Create(name);
            AutoPlayContent content = root.AddComponent<AutoPlayContent>();
            GameObject section = Child(root, "Section");
            section.AddComponent<AutoPlaySection>().reloadPoint = reloadPoint;
            // Steps run in child order, which is the order given here.
            foreach ((Action action, float period) in steps)
            {
                AutoPlayCommand step = Child(section, "AutoPlay_" + action).AddComponent<AutoPlayCommand>();
                step.action = action;
                step.delayPeriod = period;
            }
            return content;
        }

        static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>Turns auto-play on as the debug settings do, with the start's manager prefab holding the contents.</summary>
        static void StartAutoPlay(BootedGame game, params AutoPlayContent[] contents)
        {
            // The contents go on the prefab before the mode is switched on, so the manager it
            // creates sees them.
            AppManagerSomerville.singleton.autoPlayManagerPrefab.contents = new List<AutoPlayContent>(contents);
            HelperEditorSettings.UserSettings._debugForceAutoPlayMode = true;
            // Auto-play is checked only once the fade-in has finished, waiting up to 300 frames.
            Assert.True(game.host.RunUntil(() => AppManagerSomerville.singleton.screenFadeManager.IsCompletelyFadedIn(), 300));
        }

        static bool Held(Control control)
        {
            float value;
            // A control counts as held only when the controller reports it and its value is
            // exactly 1.
            return AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(control, out value) && value == 1f;
        }

        [Fact]
        public void AutoPlayDrivesThePlayersChargeInputsStepByStep()
        {
            using (BootedGame game = new BootedGame())
            {
                GameProgressionReloadPoint start = AppManagerSomerville.singleton.GetActiveReloadPoint();
                // The blue charge holds the primary charge input and the red the secondary, each
                // for 0.5 seconds, about 30 frames.
                StartAutoPlay(game, NewContent("Content", start, (Action.UseBlueCharge, 0.5f), (Action.UseRedCharge, 0.5f)));

                Assert.True(game.host.RunUntil(() => Held(Control.ContextActionPrimaryCharge), 30));
                Assert.False(Held(Control.ContextActionSecondaryCharge));
                Assert.True(game.host.RunUntil(() => Held(Control.ContextActionSecondaryCharge), 60));
                Assert.False(Held(Control.ContextActionPrimaryCharge));
                // Once the last step ends, its input is released.
                Assert.True(game.host.RunUntil(() => !Held(Control.ContextActionSecondaryCharge), 60));
                Assert.NotNull(AppManagerSomerville.singleton.autoPlayManagerInstance);
            }
        }

        /// <summary>A reload point of another part of the game, as a section may name it.</summary>
        static GameProgressionReloadPoint OtherReloadPoint()
        {
            GameProgressionReloadPoint point = PrefabAssets.Create("Elsewhere").AddComponent<GameProgressionReloadPoint>();
            point.developerName = "Elsewhere";
            return point;
        }

        [Fact]
        public void AutoPlayStartsTheFirstContentForTheReloadPointThenChainsTheNextContent()
        {
            using (BootedGame game = new BootedGame())
            {
                GameProgressionReloadPoint start = AppManagerSomerville.singleton.GetActiveReloadPoint();
                // The first content names another reload point and must be skipped. The second
                // matches the start. The third runs after it even though its reload point differs.
                StartAutoPlay(game,
                    NewContent("OtherPlace", OtherReloadPoint(), (Action.UseContextActionA, 0.3f)),
                    NewContent("ThisPlace", start, (Action.UseBlueCharge, 0.3f)),
                    NewContent("Next", OtherReloadPoint(), (Action.UseRedCharge, 0.3f)));

                bool sawContextA = false;
                // Samples ContextActionA on every frame of both waits, so even a single frame of
                // it is caught.
                System.Func<Control, bool> heldWatchingA = control =>
                {
                    sawContextA |= Held(Control.ContextActionA);
                    return Held(control);
                };
                Assert.True(game.host.RunUntil(() => heldWatchingA(Control.ContextActionPrimaryCharge), 30));
                Assert.True(game.host.RunUntil(() => heldWatchingA(Control.ContextActionSecondaryCharge), 60));
                Assert.False(sawContextA);
            }
        }

        [Fact]
        public void SetPlayerControlFeedsTheCurvesAndBringsThePlayerBackWhenItStrays()
        {
            using (BootedGame game = new BootedGame())
            {
                AutoTestSetPlayerControl autoTest = new GameObject("AutoTest").AddComponent<AutoTestSetPlayerControl>();
                // X held at 1 and Y at 0 give a horizontal move input of exactly 1.
                autoTest.primaryInputCurveX = AnimationCurve.Linear(0f, 1f, 1f, 1f);
                autoTest.primaryInputCurveY = AnimationCurve.Linear(0f, 0f, 1f, 0f);
                EntityPlayer player = game.Player;
                Vector3 origin = player.PositionTracker.position;

                autoTest.RequestActivate(true);
                game.Frames(2);
                float value;
                AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(Control.MoveHorizontal, out value);
                Assert.Equal(1f, value, 3);

                // Twenty units off is taken to be beyond the restart distance, so one frame later
                // the player must be back within it.
                player.OnTeleport(origin + new Vector3(20f, 0f, 0f), Quaternion.identity);
                game.Frames(1);
                Assert.True((player.PositionTracker.position - origin).magnitude < autoTest.restartWhenThisFarFromOrigin);

                // Switching it off releases the input to 0.
                autoTest.RequestActivate(false);
                game.Frames(1);
                AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(Control.MoveHorizontal, out value);
                Assert.Equal(0f, value);
            }
        }

        [Fact]
        public void HinterlandStaysOffWithoutAMachineOnTheCommandLine()
        {
            // Holds only when the test process is started without the machine switch.
            Assert.DoesNotContain(System.Environment.GetCommandLineArgs(), a => string.Equals(a, Hinterland.CommandLine.SetHinterlandMachine, System.StringComparison.OrdinalIgnoreCase));

            // Without the switch, initialising fails, the calls that follow leave it off, and it
            // never reports running.
            Assert.False(HinterlandClient.Initialise());
            HinterlandClient.OnStartGame();
            HinterlandClient.OnUpdate(true, "Level01_Start");
            Assert.False(HinterlandClient.IsHinterlandRunning);
        }
    }
}
