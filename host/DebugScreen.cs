// What the DebugManager puts on screen besides its log (the IMGUI and UI stand-ins draw nothing): its open list menu
// (the script menu, K, or the reload-point menu, L), as "[debug menu] ..." when it opens, when its selected row moves
// and when it closes, and its temporary text (e.g. a game-speed hot key's), as "[debug] ...".
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using brivatia;

namespace Host
{
    public static class DebugScreen
    {
        static readonly FieldInfo s_ActiveMenu = typeof(DebugManager).GetField("activeRuntimeDebugListMenu", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly FieldInfo s_Rows = typeof(RuntimeDebugListMenu).GetField("items", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly FieldInfo s_Selected = typeof(RuntimeDebugListMenu).GetField("currentItemIndex", BindingFlags.NonPublic | BindingFlags.Instance);

        static RuntimeDebugListMenu s_Menu;
        static int s_Row;
        static string s_TempText;

        public static void Show(Action<string> show)
        {
            DebugManager debug = DebugManager.singleton;
            if (debug == null || show == null)
            {
                return;
            }
            RuntimeDebugListMenu menu = (RuntimeDebugListMenu)s_ActiveMenu.GetValue(debug);
            if (menu != s_Menu)
            {
                if (s_Menu != null && menu == null)
                {
                    show("[debug menu] closed");
                }
                s_Menu = menu;
                s_Row = -1;
            }
            if (menu != null)
            {
                List<RuntimeDebugListMenu.MenuItem> rows = (List<RuntimeDebugListMenu.MenuItem>)s_Rows.GetValue(menu);
                int row = (int)s_Selected.GetValue(menu);
                if (s_Row == -1)
                {
                    show("[debug menu] " + Plain(rows[0].title) + ": " + (rows.Count - 1) + " rows (Up/Down, Return, Escape)");
                }
                if (row != s_Row && row >= 0 && row < rows.Count)
                {
                    show("[debug menu] > " + row + ". " + Plain(rows[row].title));
                }
                s_Row = row;
            }
            string text = debug.debugTempText != null ? debug.debugTempText.text : null;
            if (text != s_TempText)
            {
                s_TempText = text;
                if (!string.IsNullOrEmpty(text))
                {
                    show("[debug] " + Plain(text));
                }
            }
        }

        /// <summary>A row's text without its rich-text colour tags.</summary>
        static string Plain(string text)
        {
            return Regex.Replace(text ?? "", "<[^>]*>", "");
        }
    }
}
