// App boot, game session and game-ready state (AppLaunchControl -> AppManager states -> MasterGameStatus -> ready flags -> end and exit).
using System;
using System.Collections.Generic;
using System.IO;
using brivatia;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class AppBootTests
    {
        /// <summary>The start's boot with the game's debug-log lines (the app manager's and game status's state
        /// changes) collected.</summary>
        sealed class LoggedBoot : IDisposable
        {
            public readonly GameHost host;
            public readonly List<string> log = new List<string>();
            readonly string m_Data;

            public LoggedBoot()
            {
                // Each boot gets its own fresh data folder, so saved state from another test never
                // leaks in. Dispose deletes it.
                m_Data = Path.Combine(Path.GetTempPath(), "app-boot-" + Guid.NewGuid().ToString("N"));
                host = GameHost.Boot(m_Data);
                // Only lines written after the boot are collected. Logged matches them with the
                // "[game] " prefix the game log adds.
                host.GameLog = log.Add;
            }

            public bool Logged(string line)
            {
                return log.Contains("[game] " + line);
            }

            public void Dispose()
            {
                // Resets the shared engine loop so the next test in the collection boots from
                // scratch.
                EngineLoop.Reset();
                if (Directory.Exists(m_Data))
                {
                    Directory.Delete(m_Data, true);
                }
            }
        }

        [Fact]
        public void BootReachesGameLoadedAndQuitEndsTheGameAndExitsTheApplication()
        {
            using (LoggedBoot boot = new LoggedBoot())
            {
                // Every wait is bounded at 600 frames, so a stuck state machine fails the test
                // instead of hanging it.
                Assert.True(boot.host.RunUntil(() => AppManagerSomerville.IsGameAndMainPlayerReady, 600));
                Assert.True(boot.Logged("[AppManager] Initialising -> LoadFrontEnd"));
                Assert.True(boot.Logged("[AppManager] LoadGame -> GameLoading"));
                Assert.True(boot.Logged("[MasterGameStatus] GameInitialising -> PlayingGame"));
                Assert.True(boot.Logged("[AppManager] GameLoading -> GameLoaded"));

                GameHost.RequestQuit();
                // The condition never holds, so this only lets the quit sequence play out; false
                // means the frame budget was used up.
                Assert.False(boot.host.RunUntil(() => false, 600));
                Assert.True(GameHost.HasQuit);
                Assert.True(boot.Logged("[MasterGameStatus] GameEnding -> GameDestroyed"));
                Assert.True(boot.Logged("[AppManager] UnloadingGame -> LoadFrontEnd"));
                Assert.True(boot.Logged("[AppManager] WaitForGameStart -> ExitApplication"));
                Assert.False(AppManagerSomerville.IsGameReady);
            }
        }

        [Theory]
        [InlineData(true, "[AppManager] BringUpFrontEnd -> WaitForGameStart")]
        [InlineData(false, "[AppManager] UnloadingGame -> LoadFrontEnd")]
        public void EndingTheGameGoesToTheFrontEndMenuOnlyWhenAskedToQuitToIt(bool quitToFrontEnd, string expected)
        {
            using (LoggedBoot boot = new LoggedBoot())
            {
                Assert.True(boot.host.RunUntil(() => AppManagerSomerville.IsGameAndMainPlayerReady, 600));
                MasterGameStatus first = AppManagerSomerville.singleton.gameStatus;
                // Cleared so the log checks below see only what follows the end request.
                boot.log.Clear();

                AppManagerSomerville.singleton.RequestEndGame(quitToFrontEnd);
                Assert.True(boot.host.RunUntil(() => boot.Logged(expected), 600));
                // This wait is not asserted: after quitting to the front end the game stays
                // unready and the wait runs its full budget.
                boot.host.RunUntil(() => AppManagerSomerville.IsGameReady, 600);

                // The menu waits for a start; without it the front end is skipped and a new game loads.
                Assert.Equal(!quitToFrontEnd, AppManagerSomerville.IsGameReady);
                Assert.Equal(quitToFrontEnd, boot.Logged("[AppManager] BringUpFrontEnd -> WaitForGameStart"));
                // Either path builds a new game status; the old session's is never reused.
                Assert.NotSame(first, AppManagerSomerville.singleton.gameStatus);
            }
        }

        [Fact]
        public void WhileTheGameEndsThePlayerIsRefusedInputAndTheReadyFlagsDropBeforeUnloading()
        {
            using (LoggedBoot boot = new LoggedBoot())
            {
                Assert.True(boot.host.RunUntil(() => AppManagerSomerville.IsGameAndMainPlayerReady, 600));
                PlayerStatus status = AppManagerSomerville.singleton.gameStatus.currentPlayerStatus;
                Assert.True(status.IsActionAllowed(PlayerStatus.ePlayerAction.PlayerInput));

                AppManagerSomerville.singleton.RequestEndGame(true);
                // A single frame is enough for the ending flag to be set and for input and
                // movement to be refused.
                boot.host.Frame();
                Assert.True(AppManagerSomerville.singleton.IsCurrentGameEnding);
                Assert.False(status.IsActionAllowed(PlayerStatus.ePlayerAction.PlayerInput));
                Assert.False(status.IsActionAllowed(PlayerStatus.ePlayerAction.MoveAround));

                // By the time unloading starts, the ready flags are down, and so is the player
                // entity.
                Assert.True(boot.host.RunUntil(() => boot.Logged("[AppManager] FadeOutReadyToUnload -> UnloadingGame"), 600));
                Assert.False(AppManagerSomerville.IsGameReady);
                Assert.False(AppManagerSomerville.CanExecute(AppManagerSomerville.eExecuteMode.WaitTillGameReady));
                Assert.Null(AppManagerSomerville.Helper_PlayerEntity);
            }
        }

        /// <summary>The restart also hands the in-game camera to the new session's camera at once: the old session's
        /// camera, destroyed, is no blend source.</summary>
        [Fact]
        public void RestartWithoutAReloadPointNameRestartsFromTheSavedReloadPoint()
        {
            using (LoggedBoot boot = new LoggedBoot())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                Assert.True(boot.host.RunUntil(() => AppManagerSomerville.IsGameAndMainPlayerReady, 600));
                // Nothing is recorded on the first boot. After a restart with no name, the saved
                // start reload point is recorded.
                Assert.Null(AppManagerSomerville.singleton.ReloadPointGameStartedFrom);
                boot.log.Clear();

                Assert.True(AppManagerSomerville.singleton.RequestRestartGameFromReloadPoint());
                Assert.True(boot.host.RunUntil(() => boot.Logged("[AppManager] GameLoading -> GameLoaded"), 600));
                Assert.True(boot.Logged("[AppManager] UnloadingGame -> LoadGame"));
                Assert.Equal(BootAssets.StartReloadPoint, AppManagerSomerville.singleton.ReloadPointGameStartedFrom);
                // Not blending means the camera cut straight to the new session's camera.
                Assert.False(AppManagerSomerville.singleton.inGameCamera.GetComponent<Cinemachine.CinemachineBrain>().IsBlending);
                errors.AssertNone();
            }
        }

        [Fact]
        public void OnlyTheFirstLaunchControlCreatesTheAppManager()
        {
            using (LoggedBoot boot = new LoggedBoot())
            {
                Assert.True(boot.host.RunUntil(() => AppManagerSomerville.IsGameAndMainPlayerReady, 600));
                AppManagerSomerville app = AppManagerSomerville.singleton;
                AppLaunchControl first = UnityEngine.Object.FindObjectOfType<AppLaunchControl>();

                // Kept inactive so the prefab and launcher flag are set before the component's
                // Awake runs on activation.
                GameObject go = new GameObject("LevelAppLaunchControl");
                go.SetActive(false);
                AppLaunchControl second = go.AddComponent<AppLaunchControl>();
                second.appManagerPrefab = first.appManagerPrefab;
                second.useOfficialLauncher = true;
                go.SetActive(true);
                // Two frames so the second launch control gets through its start before the count
                // is checked.
                boot.host.Frame();
                boot.host.Frame();

                Assert.Single(UnityEngine.Object.FindObjectsOfType<AppManagerSomerville>());
                Assert.Same(app, AppManagerSomerville.singleton);
                Assert.True(AppManagerSomerville.IsGameAndMainPlayerReady);
            }
        }
    }
}
