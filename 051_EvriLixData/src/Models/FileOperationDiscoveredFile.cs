namespace EvriLix.Data.Models
{
    /// <summary>
    /// A file that a file operation found to process, with its size in bytes.
    /// </summary>
    public class FileOperationDiscoveredFile
    {
        public string Path { get; set; }
        public ulong Size { get; set; }

        public FileOperationDiscoveredFile(string path, ulong size)
        {
            Path = path;
            Size = size;
        }
    }
}
