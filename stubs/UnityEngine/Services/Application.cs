// Stands in for the Unity engine (UnityEngine.Application, UnityEngine.ThreadPriority): a running PC player.
// Quit() only raises a flag that the frame loop reads; persistentDataPath can be set by the start program.
using System;
using System.IO;

namespace UnityEngine
{
    public enum ThreadPriority
    {
        BelowNormal = 1,
        High = 4
    }

    public static class Application
    {
        /// <summary>Set by Quit(); the frame loop stops when it sees it.</summary>
        internal static bool quitRequested;

        private static string s_PersistentDataPath;
        private static int s_TargetFrameRate = -1;
        private static ThreadPriority s_BackgroundLoadingPriority = ThreadPriority.BelowNormal;

        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool IsPlaying(Object obj)
        {
            return true;
        }

        /// <summary>
        /// A writable folder kept between runs; created when first read. The start program may set it
        /// (Unity's is read-only); by default a folder under the user's home.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                if (string.IsNullOrEmpty(s_PersistentDataPath))
                {
                    string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    if (string.IsNullOrEmpty(home))
                    {
                        home = Path.GetTempPath();
                    }
                    s_PersistentDataPath = Path.Combine(home, ".unity-player-data");
                }
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
            set
            {
                s_PersistentDataPath = value;
            }
        }

        /// <summary>The folder of the running program (a player's data folder).</summary>
        public static string dataPath
        {
            get { return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar); }
        }

        public static int targetFrameRate
        {
            get { return s_TargetFrameRate; }
            set { s_TargetFrameRate = value; }
        }

        public static ThreadPriority backgroundLoadingPriority
        {
            get { return s_BackgroundLoadingPriority; }
            set { s_BackgroundLoadingPriority = value; }
        }

        public static void Quit()
        {
            quitRequested = true;
        }
    }
}
