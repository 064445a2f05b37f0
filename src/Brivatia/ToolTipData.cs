namespace brivatia
{
    /// <summary>
    /// The tooltips a menu or menu item can show.
    /// </summary>
    public static class ToolTipData
    {
        public enum eToolTipTypes
        {
            None = 0,
            NoTooltip = None,
            ControlsA,
        }
    }
}
