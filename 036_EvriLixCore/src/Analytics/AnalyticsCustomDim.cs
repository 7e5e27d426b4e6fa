namespace EvriLix.Core.Analytics
{
    /// <summary>
    /// Explicit numbers fix each source's value, so reordering the members does not change what
    /// gets reported.
    /// </summary>
    public enum AnalyticsCustomDim
    {
        PreviewPanelSource = 0,
        FileMenuSource = 1,
        DragDrop = 2,
        AddButton = 3,
        Convert = 4,
        Locker = 5,
        FolderFile = 6,
        // The sync error dialog's export of the files it lists.
        LockerReadOnlyDialogResolve = 7,
    }
}
