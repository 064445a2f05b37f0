// Save/load, progression markers and reload points (PlatformSaveManager, GameReloadControl, SetProgress,
// ProgressTransition, GameProgressionDefinition/ReloadPoint/Marker).
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using brivatia;
using Host;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class SaveProgressTests
    {
        /// <summary>The level's progression data as the game-progression prefab holds it: the start's two reload points,
        /// the second (the bridge) with a marker it presets, and a marker the level sets.</summary>
        sealed class Progression
        {
            public GameProgressionDefinitionMaster master;
            public GameProgressionReloadPoint start;
            public GameProgressionReloadPoint bridge;
            public GameProgressionMarker bridgeLowered;
            public GameProgressionMarker gateOpened;
        }

        /// <summary>Boots the start with its data folder; the progression prefab gains the level's data before
        /// the first frame, as the prefab asset would hold it. Runs until the player is held.</summary>
        static Progression Boot(string dataPath)
        {
            GameHost host = GameHost.Boot(dataPath);
            host.GameLog = null;
            // The master definition is reached through the launcher's app-manager prefab before
            // any frame runs, so markers added here are present when the game reads it.
            GameProgressionDefinitionMaster master = UnityEngine.Object.FindObjectOfType<AppLaunchControl>()
                .appManagerPrefab.masterGameDefinition.gameProgressionDefinitionMaster;
            GameProgressionDefinition act = master.definitions[0];

            Progression p = new Progression();
            p.master = master;
            p.start = act.GetComponentInChildren<GameProgressionReloadPoint>();
            p.gateOpened = BootAssets.Child(master.gameObject, "Act1_GateOpened").AddComponent<GameProgressionMarker>();
            // Only the level-set marker goes on addToEditorList; bridgeLowered reaches the game
            // only through the bridge's markersAlreadySet.
            master.addToEditorList.Add(p.gateOpened);
            p.bridgeLowered = BootAssets.Child(master.gameObject, "Act1_BridgeLowered").AddComponent<GameProgressionMarker>();
            p.bridge = act.transform.Find(BootAssets.SecondReloadPoint).GetComponent<GameProgressionReloadPoint>();
            p.bridge.markersAlreadySet.Add(p.bridgeLowered);

            // The 600-frame cap makes a boot that never gets ready fail instead of hanging.
            Assert.True(host.RunUntil(() => AppManagerSomerville.IsGameAndMainPlayerReady, 600));
            return p;
        }

        static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineLoop.Frame(GameHost.FrameTime);
            }
        }

        static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            // The condition is checked before each frame, so one already met costs no frame, and
            // one met on the last frame still counts.
            for (int i = 0; i < maxFrames && !condition(); i++)
            {
                EngineLoop.Frame(GameHost.FrameTime);
            }
            return condition();
        }

        /// <summary>
        /// The key is down for one frame and up for the next, so every press is a separate down and
        /// up edge; each press takes two frames.
        /// </summary>
        static void Press(KeyCode key)
        {
            Input.SetKey(key, true);
            Frames(1);
            Input.SetKey(key, false);
            Frames(1);
        }

        static PlatformSaveManager SaveManager
        {
            get { return AppManagerSomerville.singleton.platformManager.GetSaveManager(); }
        }

        static MasterGameStatus GameStatus
        {
            get { return AppManagerSomerville.singleton.gameStatus; }
        }

        /// <summary>A checkpoint object of the level: saves the game's progress at its reload point once ready.</summary>
        static GameReloadControl Checkpoint(GameProgressionReloadPoint point, GameReloadControl.eStyle style)
        {
            GameReloadControl control = new GameObject("Checkpoint_" + point.developerName).AddComponent<GameReloadControl>();
            control.reloadPoint = point;
            control.style = style;
            return control;
        }

        static void Cleanup(string dataPath)
        {
            // This runs in finally, so a failing test still resets the loop and removes its
            // folder, and later tests in the collection start clean.
            EngineLoop.Reset();
            if (Directory.Exists(dataPath))
            {
                Directory.Delete(dataPath, true);
            }
        }

        static string NewDataPath()
        {
            // A folder of its own for each test keeps one test's save away from another's.
            return Path.Combine(Path.GetTempPath(), "save-progress-" + Guid.NewGuid().ToString("N"));
        }

        [Fact]
        public void ProgressSavedAtACheckpointIsReadBackOnTheNextBoot()
        {
            string data = NewDataPath();
            try
            {
                Progression first = Boot(data);
                // The marker is set during play; the checkpoint placed afterwards saves it.
                new GameObject("SetProgress_Gate").AddComponent<SetProgress>().progress = first.gateOpened;
                Frames(2);
                Checkpoint(first.bridge, GameReloadControl.eStyle.SetActiveReloadPointAndSaveCurrentGameProgress);
                Frames(2);
                // Exactly one save file, in any subfolder of the data path.
                Assert.Single(Directory.GetFiles(data, "Main_SD.bf", SearchOption.AllDirectories));

                // The second boot uses the same folder and reads the save the first one wrote; the
                // level's markers are added again to the new master.
                Progression second = Boot(data);

                GameSaveDataAndSettings save = SaveManager.GetSaveData();
                Assert.Equal("Level01_Bridge", save.reloadPointName);
                Assert.Equal("Level01_Bridge", save.furthestCheckpointName);
                Assert.Contains("Act1_GateOpened", save.progress);
                Assert.True(SaveManager.IsUnlockedReloadPoint("Level01_Bridge"));
                // The check uses the second boot's marker object, not the first's.
                Assert.True(GameStatus.CheckGameProgress(second.gateOpened));
            }
            finally
            {
                Cleanup(data);
            }
        }

        /// <summary>The next start begins a new game; ended to the front end, its main menu offers Continue once the
        /// photosensitivity warning is dismissed (Return), and Continue (Return) starts the game at the saved point.</summary>
        [Fact]
        public void TheMainMenuContinuesTheNextStartFromTheSavedReloadPoint()
        {
            string data = NewDataPath();
            try
            {
                Progression first = Boot(data);
                Checkpoint(first.bridge, GameReloadControl.eStyle.SetActiveReloadPointAndSaveCurrentGameProgress);
                Frames(2);

                Boot(data);
                // A new boot starts a new game, so no reload point is active even though a save
                // exists.
                Assert.Null(AppManagerSomerville.singleton.GetActiveReloadPointName());
                AppManagerSomerville.singleton.RequestEndGame(true);
                // Keys are sent only once the open menu accepts input.
                Assert.True(RunUntil(() => Menus.OpenMenu() != null && AppManagerSomerville.singleton.unityMenuManager.ActiveMenuInteractive(), 600));
                Assert.Equal(Menus.MainMenu, Menus.OpenMenu()._name);
                // This Return dismisses the photosensitivity warning; the selection then lands on
                // Continue.
                Press(KeyCode.Return);
                // The selected object is a child of the Continue entry, hence the parent's name.
                Assert.Equal("Continue", EventSystem.current.currentSelectedGameObject.transform.parent.name);

                Press(KeyCode.Return);
                Assert.True(RunUntil(() => AppManagerSomerville.IsGameAndMainPlayerReady, 600));
                Assert.Equal("Level01_Bridge", AppManagerSomerville.singleton.ReloadPointGameStartedFrom);
                Assert.Null(Menus.OpenMenu());
            }
            finally
            {
                Cleanup(data);
            }
        }

        [Fact]
        public void FurthestCheckpointOnlyMovesForward()
        {
            string data = NewDataPath();
            try
            {
                Progression p = Boot(data);
                // A new save has not unlocked the bridge.
                Assert.False(SaveManager.IsUnlockedReloadPoint("Level01_Bridge"));

                Checkpoint(p.bridge, GameReloadControl.eStyle.SetActiveReloadPointAndSaveCurrentGameProgress);
                Frames(1);
                // Going back to the start moves the active point back, but the furthest checkpoint
                // stays at the bridge.
                Checkpoint(p.start, GameReloadControl.eStyle.SetActiveReloadPointAndSaveCurrentGameProgress);
                Frames(1);

                GameSaveDataAndSettings save = SaveManager.GetSaveData();
                Assert.Equal("Level01_Start", save.reloadPointName);
                Assert.Equal("Level01_Bridge", save.furthestCheckpointName);
                Assert.True(SaveManager.IsUnlockedReloadPoint("Level01_Bridge"));
            }
            finally
            {
                Cleanup(data);
            }
        }

        /// <summary>An older save is migrated step by step on load: each step resets the settings added since.</summary>
        [Theory]
        [InlineData(1000, 1, 0, 0)]
        [InlineData(1100, 3, 0, 0)]
        [InlineData(1150, 3, 2, 0)]
        [InlineData(1200, 3, 2, 1)]
        public void OlderSaveVersionsAreMigratedOnLoad(int version, int inputMode, int vSyncRate, int consoleGraphicsMode)
        {
            string data = NewDataPath();
            try
            {
                Boot(data);
                GameSaveDataAndSettings save = SaveManager.GetSaveData();
                // Every setting is moved off what migration resets it to, so the loaded values
                // show which steps ran. At 1000 all three are reset (1, 0, 0); at 1100 input mode
                // 3 survives; at 1150 vSync rate 2 survives too; at 1200 nothing is reset.
                save.saveVersion = version;
                save._inputMode = 3;
                save._vSyncRate = 2;
                save._consoleGraphicsMode = 1;
                // The altered data is written to disk and then read back as a new object.
                SaveManager.QuickSave();

                Assert.Equal(PlatformSaveManager.LoadSaveStatus.eSuccessReturn, SaveManager.OnLoad());

                GameSaveDataAndSettings loaded = SaveManager.GetSaveData();
                Assert.NotSame(save, loaded);
                Assert.Equal(GameSaveDataAndSettings.CurrentSaveVersion, loaded.saveVersion);
                Assert.Equal(inputMode, loaded._inputMode);
                Assert.Equal(vSyncRate, loaded._vSyncRate);
                Assert.Equal(consoleGraphicsMode, loaded._consoleGraphicsMode);
            }
            finally
            {
                Cleanup(data);
            }
        }

        [Serializable]
        sealed class ForeignData
        {
            /// <summary>
            /// The field name matches the save's own field, but the type differs: the load has to
            /// refuse the file by its type.
            /// </summary>
            public string reloadPointName = "Level01_Bridge";
        }

        [Fact]
        public void ASaveFileHoldingAnotherTypeIsRefusedAndAMissingOneClearsTheSave()
        {
            string data = NewDataPath();
            try
            {
                Boot(data);
                string file = Directory.GetFiles(data, "Main_SD.bf", SearchOption.AllDirectories)[0];
                using (FileStream stream = File.Create(file))
                {
                    new BinaryFormatter().Serialize(stream, new ForeignData());
                }
                Assert.Equal(PlatformSaveManager.LoadSaveStatus.eFailReturn, SaveManager.OnLoad());

                // A missing file fails too and leaves no save loaded.
                File.Delete(file);
                Assert.Equal(PlatformSaveManager.LoadSaveStatus.eFailReturn, SaveManager.OnLoad());
                Assert.False(SaveManager.HasSaveLoaded());
            }
            finally
            {
                Cleanup(data);
            }
        }

        [Fact]
        public void ReloadNowRestartsTheGameFromThatPointWithItsMarkers()
        {
            string data = NewDataPath();
            try
            {
                Progression p = Boot(data);
                // The current status object is kept, so the restart shows as a new one.
                MasterGameStatus first = GameStatus;
                Assert.False(first.CheckGameProgress(p.bridgeLowered));

                Checkpoint(p.bridge, GameReloadControl.eStyle.DoReloadNow);
                Frames(2);
                Assert.True(AppManagerSomerville.singleton.RestartAlreadyPending());
                // Readiness alone would hold before the restart; a new status object shows the
                // game really started again.
                Assert.True(RunUntil(() => AppManagerSomerville.IsGameReady && GameStatus != first, 600));

                Assert.Equal("Level01_Bridge", AppManagerSomerville.singleton.GetActiveReloadPointName());
                // The bridge's markersAlreadySet take effect when the game restarts there.
                Assert.True(GameStatus.CheckGameProgress(p.bridgeLowered));
            }
            finally
            {
                Cleanup(data);
            }
        }

        /// <summary>ProgressTransition sets its marker when the player is inside its zone, only once the required
        /// progress is met.</summary>
        [Theory]
        [InlineData(true, true, true)]
        [InlineData(true, false, false)]
        [InlineData(false, true, false)]
        public void ZoneEntrySetsTheMarkerOnlyWithTheRequiredProgress(bool playerInside, bool requiredMet, bool expectSet)
        {
            string data = NewDataPath();
            try
            {
                Progression p = Boot(data);
                // The required marker is set before the zone exists.
                if (requiredMet)
                {
                    GameStatus.SetGameProgress(p.gateOpened);
                }
                GameObject zone = new GameObject("ProgressZone");
                zone.SetActive(false);
                // A 20 m offset puts the player outside the sphere scaled to 3.
                zone.transform.position = AppManagerSomerville.Helper_PlayerEntity.transform.position + (playerInside ? Vector3.zero : new Vector3(20f, 0f, 0f));
                zone.transform.localScale = new Vector3(3f, 3f, 3f);
                ShapeCollection shapes = zone.AddComponent<ShapeCollection>();
                shapes.shapes.Add(zone.AddComponent<ShapeSphere>());
                zone.AddComponent<ZoneBase>();
                ProgressTransition transition = zone.AddComponent<ProgressTransition>();
                transition.requiredProgress = p.gateOpened;
                transition.marker = p.bridgeLowered;
                transition.style = ProgressTransition.eStyle.OnZoneEntrySetProgress;
                zone.SetActive(true);
                Frames(3);

                Assert.Equal(expectSet, GameStatus.CheckGameProgress(p.bridgeLowered));
            }
            finally
            {
                Cleanup(data);
            }
        }

        /// <summary>A ProgressChecker set to hide its target hides it once the marker is set, and shows it before.</summary>
        [Fact]
        public void AProgressCheckerSetToIsNotActiveHidesItsTargetOnceTheMarkerIsSet()
        {
            string data = NewDataPath();
            try
            {
                Progression p = Boot(data);
                GameObject gate = new GameObject("GateBlocker");
                ProgressChecker checker = new GameObject("GateChecker").AddComponent<ProgressChecker>();
                checker.progress = p.gateOpened;
                checker.target = gate;
                checker.test = ProgressChecker.eTest.ProgressExists;
                checker.action = ProgressChecker.eAction.IsNotActive;
                Frames(2);
                // Before the marker is set, the target stays shown.
                Assert.True(gate.activeSelf);

                GameStatus.SetGameProgress(p.gateOpened);
                Frames(2);
                Assert.False(gate.activeSelf);
            }
            finally
            {
                Cleanup(data);
            }
        }
    }
}
