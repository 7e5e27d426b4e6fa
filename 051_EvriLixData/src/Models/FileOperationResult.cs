namespace EvriLix.Data.Models
{
    /// <summary>
    /// How a file operation (export, move, copy) ended: whether it succeeded, the files it
    /// completed, and, when it failed, the message to show and whether the disk ran out of space.
    /// </summary>
    public class FileOperationResult
    {
        public bool Success { get; set; }
        public FileOperationCompletedFile[] CompletedFiles { get; set; }
        public string ExceptionMessage { get; set; }
        public bool IsNotEnoughSpaceError { get; set; }
    }
}
