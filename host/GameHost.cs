// The start: does the Unity player's part, and no more. It builds in code what the player would load (the
// Input Manager settings, the settings assets, the prefabs, the boot scene with its AppLaunchControl, the level
// scene's content) and runs the stand-in engine's player loop. Everything else is the game's own classes.
using System;
using brivatia;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public sealed class GameHost
    {
        /// <summary>The length of one frame, in seconds.</summary>
        public const float FrameTime = 1f / 60f;

        readonly BootAssets m_Assets;
        int m_Frames;

        /// <summary>Set by RequestQuit, until the main menu's Exit is clicked.</summary>
        static bool s_QuitWanted;

        GameHost(BootAssets assets)
        {
            m_Assets = assets;
        }

        /// <summary>The player entity the level scene's spawner spawned, once that scene is loaded and the game ready.</summary>
        public EntityPlayer ScenePlayer
        {
            get { return m_Assets.level.Player; }
        }

        public int FrameCount
        {
            get { return m_Frames; }
        }

        /// <summary>The game's own readiness flags.</summary>
        public static bool IsGameReady
        {
            get { return AppManagerSomerville.IsGameReady; }
        }

        public static bool IsPlayerHeld
        {
            get { return AppManagerSomerville.IsGameAndMainPlayerReady; }
        }

        /// <summary>True once the game has quit (Application.Quit, then OnApplicationQuit, at the end of a frame).</summary>
        public static bool HasQuit
        {
            get { return EngineLoop.quitRequested; }
        }

        /// <summary>A fresh player start: saves go to dataPath (Application.persistentDataPath), then the boot scene
        /// is made as the player would load it. Its AppLaunchControl instantiates the app manager on the first frame.</summary>
        public static GameHost Boot(string dataPath)
        {
            EngineLoop.Reset();
            s_QuitWanted = false;
            System.IO.Directory.CreateDirectory(dataPath);
            Application.persistentDataPath = dataPath;
            SceneManager.SetBuildScenes(BootAssets.BootSceneName, BootAssets.LevelSceneName);
            InputSettings.Apply();

            BootAssets assets = BootAssets.Build();
            GameHost host = new GameHost(assets);
            assets.level.Listen();
            BootScene.Build(assets);
            return host;
        }

        /// <summary>Where the game's debug-log lines go (DebugManager.PostMessage, shown on screen in the game's log
        /// windows), and the sound engine's events: the console unless set otherwise.</summary>
        public Action<string> GameLog = Console.WriteLine;

        /// <summary>One frame of the player loop, then the game's debug-log lines, what its debug manager shows, and
        /// the sound events of that frame.</summary>
        public void Frame()
        {
            EngineLoop.Frame(FrameTime);
            m_Frames++;
            if (s_QuitWanted)
            {
                QuitThroughMainMenu();
            }
            GameLogWindow.Drain(GameLog);
            DebugScreen.Show(GameLog);
            SoundEngineLog.Drain(GameLog);
        }

        /// <summary>Runs frames until the condition holds (true) or maxFrames have run or the game quit (false).</summary>
        public bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                {
                    return true;
                }
                if (HasQuit)
                {
                    return false;
                }
                Frame();
            }
            return condition();
        }

        /// <summary>Asks the game to quit through its own path: the game under way ends back to the front end
        /// (AppManager.RequestEndGame), whose main menu's Exit then exits the application behind a fade.</summary>
        public static void RequestQuit()
        {
            if (AppManagerSomerville.singleton == null)
            {
                Application.Quit();
                return;
            }
            s_QuitWanted = true;
        }

        /// <summary>One frame's step of a quit: a game under way is ended to the front end as the pause menu's quit
        /// does (its menus closed, so it is no longer paused), and once the main menu takes input, Exit is clicked.</summary>
        static void QuitThroughMainMenu()
        {
            AppManagerSomerville app = AppManagerSomerville.singleton;
            if (app.gameStatus != null && !app.IsCurrentGameEnding)
            {
                app.unityMenuManager.CloseAllMenus();
                app.RequestEndGame(true);
            }
            else if (Menus.Click(Menus.MainMenu, "Exit"))
            {
                s_QuitWanted = false;
            }
        }
    }
}
