// The screen's debug-log window: DebugManager.PostMessage queues the game's log lines for its on-screen log windows,
// and with no DebugManager (its prefab needs the debug UI) they would wait forever. The host shows them instead,
// taking them from that queue each frame.
using System;
using System.Collections.Generic;
using System.Reflection;
using brivatia;

namespace Host
{
    public static class GameLogWindow
    {
        static readonly FieldInfo s_Pending = typeof(DebugManager).GetField("s_PendingDebugMessages", BindingFlags.NonPublic | BindingFlags.Static);

        public static void Drain(Action<string> show)
        {
            List<string> pending = s_Pending != null ? s_Pending.GetValue(null) as List<string> : null;
            if (pending == null || pending.Count == 0 || DebugManager.singleton != null)
            {
                return;
            }
            string[] lines = pending.ToArray();
            pending.Clear();
            if (show == null)
            {
                return;
            }
            foreach (string line in lines)
            {
                show("[game] " + line);
            }
        }
    }
}
