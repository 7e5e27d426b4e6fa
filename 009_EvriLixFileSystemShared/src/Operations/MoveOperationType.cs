namespace EvriLix.FileSystem.Shared.Operations
{
    /// <summary>
    /// Passed to IFileSystemManager.Move to choose copy with safe delete or a plain move.
    /// </summary>
    public enum MoveOperationType
    {
        CopyAndSafeDelete, MoveWithoutSafeDelete,

        // Another version's name: a move within one locker (FileOperationService.MoveFiles).
        InternalMove = MoveWithoutSafeDelete
    }
}
