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
        DeletingFile
    }

}
