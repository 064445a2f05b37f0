// Stands in for the Unity engine (UnityEngine.Debug, UnityEngine.LogType): messages go to the console (stdout),
// warnings and errors prefixed; the draw calls draw nothing. Debug.logged lets the start program and tests see
// every message logged (it is not part of Unity's API).
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        /// <summary>Raised for every message logged, with its text and kind (not part of Unity's API).</summary>
        public static event Action<string, LogType> logged;

        public static void Log(object message)
        {
            Write(message, LogType.Log);
        }

        public static void Log(object message, Object context)
        {
            Write(message, LogType.Log);
        }

        public static void LogWarning(object message)
        {
            Write(message, LogType.Warning);
        }

        public static void LogWarning(object message, Object context)
        {
            Write(message, LogType.Warning);
        }

        public static void LogError(object message)
        {
            Write(message, LogType.Error);
        }

        public static void LogError(object message, Object context)
        {
            Write(message, LogType.Error);
        }

        public static void LogException(Exception exception)
        {
            Write(exception, LogType.Exception);
        }

        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }

        private static void Write(object message, LogType type)
        {
            // Unity prints a null message as "Null".
            string text = message == null ? "Null" : message.ToString();
            string prefix;
            switch (type)
            {
                case LogType.Warning: prefix = "Warning: "; break;
                case LogType.Error: prefix = "Error: "; break;
                case LogType.Exception: prefix = "Exception: "; break;
                default: prefix = string.Empty; break;
            }
            Console.Out.WriteLine(prefix + text);
            Action<string, LogType> handler = logged;
            if (handler != null)
            {
                handler(text, type);
            }
        }
    }
}
