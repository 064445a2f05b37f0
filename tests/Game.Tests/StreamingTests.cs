// Scene streaming and level staging (StreamControl, StreamManager, LevelStagingManager, StreamableScene).
using System;
using System.Collections.Generic;
using System.IO;
using brivatia;
using Host;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Sharing the player loop collection keeps booted games in these tests from ever overlapping
    /// with other tests.
    /// </summary>
    [Collection("Player loop")]
    public class StreamingTests
    {
        const string Cave = "Level01_Cave";
        const string Tower = "Level01_Tower";
        const string Lighting = "Level01_Lighting";

        /// <summary>Boots the start with the level's streamed sections in the build list (after the boot scene and
        /// the level) and the lighting sub scene listed under the level's main scene, as the build settings and
        /// the scene definition hold them; runs until the player is held.</summary>
        static GameHost Boot(string dataPath)
        {
            GameHost host = GameHost.Boot(dataPath);
            host.GameLog = null;
            // Sections must be in the build list, or the stream manager drops requests for them.
            // Level09_NotInBuild is left out on purpose.
            SceneManager.SetBuildScenes(BootAssets.BootSceneName, BootAssets.LevelSceneName, Cave, Tower, Lighting);
            StreamableScene level = UnityEngine.Object.FindObjectOfType<AppLaunchControl>().mainScene.mainSceneFile;
            // The sub scene is added before the game runs, so the level stager finds it when the
            // main scene first loads.
            level.subScenes.Add(Streamable(Lighting));
            // Boot fails the test if the player is not ready within 600 frames.
            Assert.True(host.RunUntil(() => AppManagerSomerville.IsGameAndMainPlayerReady, 600));
            return host;
        }

        /// <summary>A streamable section: its StreamableScene asset, named as the scene.</summary>
        static StreamableScene Streamable(string sceneName)
        {
            return PrefabAssets.Create(sceneName).AddComponent<StreamableScene>();
        }

        /// <summary>A stream trigger of the level: a zone (one sphere) at `centre` sending one request.</summary>
        static StreamControl StreamTrigger(StreamableScene scene, StreamControl.eCommand command, Vector3 centre)
        {
            GameObject go = new GameObject("StreamControl_" + command + "_" + scene.SceneName);
            // The object stays inactive until the scene and command are set, so the trigger's
            // components never start half configured.
            go.SetActive(false);
            go.transform.position = centre;
            // The sphere scales with the transform. The zone covers the player's position, while a
            // trigger 30 units off stays clear of it.
            go.transform.localScale = new Vector3(4f, 4f, 4f);
            ShapeCollection shapes = go.AddComponent<ShapeCollection>();
            shapes.shapes.Add(go.AddComponent<ShapeSphere>());
            go.AddComponent<ZoneBase>();
            StreamControl control = go.AddComponent<StreamControl>();
            control.scene = scene;
            control.command = command;
            go.SetActive(true);
            return control;
        }

        static StreamManager Streams
        {
            get { return AppManagerSomerville.singleton.streamManager; }
        }

        static Vector3 PlayerPosition
        {
            get { return AppManagerSomerville.Helper_PlayerEntity.transform.position; }
        }

        static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            // The condition is checked before every frame and once more at the end, so a condition
            // met on the last allowed frame still passes.
            for (int i = 0; i < maxFrames && !condition(); i++)
            {
                EngineLoop.Frame(GameHost.FrameTime);
            }
            return condition();
        }

        static void Run(string test, Action body)
        {
            // Each run gets its own data folder, so saved data never carries over between tests;
            // the folder is deleted afterwards.
            string data = Path.Combine(Path.GetTempPath(), "streaming-" + test + "-" + Guid.NewGuid().ToString("N"));
            try
            {
                Boot(data);
                body();
            }
            finally
            {
                // The reset runs even when the body throws, so a failed test does not leave a game
                // running for the next one.
                EngineLoop.Reset();
                if (Directory.Exists(data))
                {
                    Directory.Delete(data, true);
                }
            }
        }

        [Fact]
        public void StreamTriggersLoadAndUnloadASectionWhenThePlayerIsInside()
        {
            Run("trigger", () =>
            {
                StreamableScene cave = Streamable(Cave);
                StreamControl load = StreamTrigger(cave, StreamControl.eCommand.Load, PlayerPosition);
                Assert.True(RunUntil(() => Streams.IsSceneFullyLoaded(cave, true), 300));
                Assert.True(SceneManager.GetSceneByName(Cave).isLoaded);
                // A load trigger disables itself once it has sent its request.
                Assert.False(load.enabled);

                StreamTrigger(cave, StreamControl.eCommand.Unload, PlayerPosition);
                Assert.True(RunUntil(() => !SceneManager.GetSceneByName(Cave).isLoaded, 300));
                Assert.False(Streams.IsSceneWanted(cave));
            });
        }

        [Fact]
        public void AStreamTriggerWaitsForThePlayerToEnterItsZone()
        {
            Run("outside", () =>
            {
                StreamableScene cave = Streamable(Cave);
                StreamControl load = StreamTrigger(cave, StreamControl.eCommand.Load, PlayerPosition + new Vector3(30f, 0f, 0f));
                for (int i = 0; i < 30; i++)
                {
                    EngineLoop.Frame(GameHost.FrameTime);
                }
                Assert.True(load.enabled);
                Assert.False(Streams.IsSceneWanted(cave));
                Assert.False(SceneManager.GetSceneByName(Cave).isLoaded);
            });
        }

        /// <summary>Requests the stream manager drops: a load of a scene that is not in the build, and an unload of a
        /// scene it never tracked. Neither leaves it busy.</summary>
        [Theory]
        [InlineData("Level09_NotInBuild", true)]
        [InlineData(Tower, false)]
        public void RequestsForScenesOutsideTheBuildOrNeverLoadedAreDropped(string sceneName, bool load)
        {
            Run("dropped", () =>
            {
                StreamableScene scene = Streamable(sceneName);
                // The second argument chooses between load (true) and unload (false).
                Streams.RequestLoadMainScene(scene, load);
                for (int i = 0; i < 5; i++)
                {
                    EngineLoop.Frame(GameHost.FrameTime);
                }
                Assert.False(Streams.IsBusy());
                Assert.False(Streams.IsSceneWanted(scene));
                Assert.False(SceneManager.GetSceneByName(sceneName).isLoaded);
            });
        }

        [Fact]
        public void ScenesLoadOneAtATimeInTheOrderRequested()
        {
            Run("order", () =>
            {
                List<string> loaded = new List<string>();
                UnityAction<Scene, LoadSceneMode> listener = (scene, mode) => loaded.Add(scene.name);
                SceneManager.sceneLoaded += listener;
                try
                {
                    StreamableScene tower = Streamable(Tower);
                    StreamableScene cave = Streamable(Cave);
                    Streams.RequestLoadMainScene(tower, true);
                    Streams.RequestLoadMainScene(cave, true);
                    // One frame after both requests, the manager is already busy with the first.
                    EngineLoop.Frame(GameHost.FrameTime);
                    Assert.True(Streams.IsBusy());

                    Assert.True(RunUntil(() => loaded.Count == 1, 300));
                    Assert.Equal(Tower, loaded[0]);
                    // The Tower load finishing does not mean Cave is in, so loads run one after
                    // another and never together.
                    Assert.False(Streams.IsSceneFullyLoaded(cave, true));

                    Assert.True(RunUntil(() => Streams.IsSceneFullyLoaded(cave, true), 300));
                    Assert.Equal(new[] { Tower, Cave }, loaded.ToArray());
                }
                finally
                {
                    // Removing the listener in finally keeps it from recording scene loads in
                    // later tests.
                    SceneManager.sceneLoaded -= listener;
                }
            });
        }

        /// <summary>Without staging data, the level stager loads a main scene's sub scenes along with it.</summary>
        [Fact]
        public void TheMainScenesSubScenesLoadWithIt()
        {
            Run("subscenes", () =>
            {
                Assert.True(RunUntil(() => SceneManager.GetSceneByName(Lighting).isLoaded, 300));
                Assert.True(SceneManager.GetSceneByName(BootAssets.LevelSceneName).isLoaded);
            });
        }
    }
}
