using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// Log lines of the game's Wwise use, written to the Unity log unless the log level is None.
    /// </summary>
    public static class UnityWwiseDebug
    {
        public enum DebugLogLevel
        {
            None,
            Normal,
            Verbose,
        }

        /// <summary>
        /// How much is logged; callers write their extra detail only at Verbose.
        /// </summary>
        public static DebugLogLevel logLevel = DebugLogLevel.Normal;

        public static void Log(string message)
        {
            if (logLevel > DebugLogLevel.None)
            {
                Debug.Log("Wwise: " + message);
            }
        }
    }
}
