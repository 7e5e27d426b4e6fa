namespace EvriLix.Data.Models
{
    /// <summary>
    /// A file that a file operation finished, with its size in bytes and where it went.
    /// </summary>
    public class FileOperationCompletedFile : FileOperationDiscoveredFile
    {
        public string DestinationPath { get; set; }

        public FileOperationCompletedFile(string path, ulong size, string destinationPath)
            : base(path, size)
        {
            DestinationPath = destinationPath;
        }
    }
}
