using EvriLix.Data.Enums;

namespace EvriLix.Data.Models.CollisionResolver
{
    /// <summary>
    /// A name conflict of a file operation, as the resolver is asked about it: the item at Location
    /// meets an existing one at Destination; TotalCount is the number of files the operation found.
    /// </summary>
    public class FileConflictData
    {
        public int TotalCount { get; set; }
        public FileSystemOperationType Action { get; set; }
        public string Location { get; set; }
        public string Destination { get; set; }
    }
}
