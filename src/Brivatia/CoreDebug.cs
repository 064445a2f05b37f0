namespace brivatia
{
    /// <summary>
    /// Debug state shared with the app: while a modal debug dialog is up, gameplay is paused.
    /// </summary>
    public static class CoreDebug
    {
        public static bool ModalDialogActive { get; set; }
    }
}
