// A game booted by the start's own code (host/GameHost), for the tests of the jobs that run inside it.
using System;
using System.IO;
using brivatia;
using Host;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// Boots the game as `dotnet run --project host` does and runs it until it holds its player. Disposing resets
    /// the engine and removes the save folder. Tests that use it belong to the "Player loop" collection.
    /// </summary>
    public sealed class BootedGame : IDisposable
    {
        public readonly GameHost host;
        public readonly string dataPath;

        public BootedGame()
        {
            dataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
            host = GameHost.Boot(dataPath);
            host.GameLog = null;
            if (!host.RunUntil(() => AppManagerSomerville.IsGameAndMainPlayerReady, 600))
            {
                throw new InvalidOperationException("The game did not reach ready with its player.");
            }
        }

        public EntityPlayer Player
        {
            get { return host.ScenePlayer; }
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                host.Frame();
            }
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            if (Directory.Exists(dataPath))
            {
                Directory.Delete(dataPath, true);
            }
        }
    }
}
