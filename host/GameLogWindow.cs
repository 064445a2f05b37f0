// The screen's debug-log window: DebugManager.PostMessage queues the game's log lines, and the DebugManager hands them
// to its on-screen log windows each frame. The host shows on the console each line the game's log window receives,
// and, while there is no DebugManager (before the app manager sets its own up), the lines the queue holds.
using System;
using System.Collections.Generic;
using System.Reflection;
using brivatia;

namespace Host
{
    public static class GameLogWindow
    {
        static readonly FieldInfo s_Pending = typeof(DebugManager).GetField("s_PendingDebugMessages", BindingFlags.NonPublic | BindingFlags.Static);
        static readonly FieldInfo s_Lines = typeof(DebugLogWindow).GetField("lines", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly FieldInfo s_LinesRemoved = typeof(DebugLogWindow).GetField("TotalLinesRemoved", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>The log window last read, and how many lines it has received that were shown.</summary>
        static DebugLogWindow s_Window;
        static int s_Shown;

        public static void Drain(Action<string> show)
        {
            if (DebugManager.singleton != null)
            {
                ShowWindowLines(show);
                return;
            }
            List<string> pending = s_Pending != null ? s_Pending.GetValue(null) as List<string> : null;
            if (pending == null || pending.Count == 0)
            {
                return;
            }
            string[] lines = pending.ToArray();
            pending.Clear();
            Show(show, lines, 0);
        }

        /// <summary>The lines the DebugManager's log window received since the last read (it keeps its latest 64 and
        /// counts those it dropped).</summary>
        static void ShowWindowLines(Action<string> show)
        {
            DebugLogWindow window = DebugManager.singleton.GetComponentInChildren<DebugLogWindow>(true);
            if (window != s_Window)
            {
                s_Window = window;
                s_Shown = 0;
            }
            if (window == null)
            {
                return;
            }
            List<string> lines = (List<string>)s_Lines.GetValue(window);
            int removed = (int)s_LinesRemoved.GetValue(window);
            int first = Math.Max(s_Shown - removed, 0);
            s_Shown = removed + lines.Count;
            Show(show, lines, first);
        }

        static void Show(Action<string> show, IList<string> lines, int first)
        {
            if (show == null)
            {
                return;
            }
            for (int i = first; i < lines.Count; i++)
            {
                show("[game] " + lines[i]);
            }
        }
    }
}
