namespace EvriLix.Core.Analytics
{
    /// <summary>
    /// The implicit values follow the order of declaration, so new members should be added at the
    /// end.
    /// </summary>
    public enum FileActionType
    {
        AddingFileDragDrop,
        AddingFileAddButton,
        ConvertingToLocker,
        // The name that the tray's locker conversion hands on.
        Convert = ConvertingToLocker,
        DeletingFile,
        // 016's CloudFileEventsService's names: files added by hand (the add button), by drag and drop, and by
        // the backup clean-up on exit (an own value).
        Manual = AddingFileAddButton,
        Drag = AddingFileDragDrop,
        BackupCleanup = DeletingFile + 1,
        // 016's FileEventsService's names: files added, moved or copied into a local locker (own values).
        Add,
        Move,
        Copy,
        // 016's GoogleAnalyticsService's names: files decrypted or exported out of a locker (own values).
        Decrypt,
        Export
    }

}
