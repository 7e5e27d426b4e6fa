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
        // The selected item info panel's export of the selected items, decrypted.
        DecryptedFolderIcon = 8,
        // Read by 016's CloudLockerEventsService and CloudFileEventsService.
        Dimension5 = 9,
        FullyCloud = 10,
        AddFileManually = 11,
        AddFileDragandDrop = 12,
        AddFileBackupCleanuponExit = 13,
        // Read by 016's FileEventsService.
        AddFile = 14,
        MoveFile = 15,
        CopyFile = 16,
        // Read by 016's GoogleAnalyticsService (files decrypted, exported out of a locker).
        DecryptFile = 17,
        ExportFile = 18,
    }
}
