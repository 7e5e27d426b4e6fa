using EvriLix.Data.Enums;

namespace EvriLix.Data.Models.CollisionResolver
{
    /// <summary>
    /// A file operation's item as it crosses to the other process to be resolved: plain values only,
    /// IsContainer telling a folder from a file.
    /// </summary>
    public class FileSystemOperationItemDTO
    {
        public string Path { get; set; }
        public bool IsContainer { get; set; }
        public FileSystemOperationType Operation { get; set; }
        public string DestinationPath { get; set; }
        public ulong Size { get; set; }
    }
}
