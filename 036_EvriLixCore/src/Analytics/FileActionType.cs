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
        DeletingFile
    }

}
