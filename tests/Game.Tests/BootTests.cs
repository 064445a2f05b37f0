// The start, through the same code as `dotnet run --project host`: the game reaches ready and holds the level's player.
using System;
using System.IO;
using brivatia;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The engine stand-in is one static player: tests that run it go one at a time, apart from all others.</summary>
    [CollectionDefinition("Player loop", DisableParallelization = true)]
    public class PlayerLoopCollection
    {
    }

    [Collection("Player loop")]
    public class BootTests
    {
        [Fact]
        public void BootReachesReadyGameWithThePlayer()
        {
            string data = Path.Combine(Path.GetTempPath(), "boot-test-" + Guid.NewGuid().ToString("N"));
            try
            {
                GameHost host = GameHost.Boot(data);
                host.GameLog = null;

                Assert.True(host.RunUntil(() => AppManagerSomerville.IsGameAndMainPlayerReady, 600));
                Assert.True(AppManagerSomerville.IsGameReady);
                Assert.NotNull(host.ScenePlayer);
                Assert.Same(host.ScenePlayer, AppManagerSomerville.Helper_PlayerEntity);

                Input.SetKey(KeyCode.D, true);
                host.Frame();
                InputControllerSomerville controller = AppManagerSomerville.singleton.inputControllerManager.currentInputController;
                float value;
                Assert.True(controller.GetInput(InputControllerSomerville.eControlType.MoveHorizontal, out value));
                Assert.Equal(1f, value);
            }
            finally
            {
                EngineLoop.Reset();
                if (Directory.Exists(data))
                {
                    Directory.Delete(data, true);
                }
            }
        }
    }
}
