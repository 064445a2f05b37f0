using System.Collections.Generic;

namespace brivatia
{
    /// <summary>
    /// Keeps the set of tooltips to show; the menu manager rebuilds it every frame.
    /// </summary>
    public static class ToolTipManager
    {
        static readonly HashSet<ToolTipData.eToolTipTypes> activeToolTips = new HashSet<ToolTipData.eToolTipTypes>();

        public static void SetTooltip(ToolTipData.eToolTipTypes type, bool active)
        {
            if (type == ToolTipData.eToolTipTypes.None)
            {
                return;
            }
            if (active)
            {
                activeToolTips.Add(type);
            }
            else
            {
                activeToolTips.Remove(type);
            }
        }

        public static void ClearToolTips()
        {
            activeToolTips.Clear();
        }
    }
}
