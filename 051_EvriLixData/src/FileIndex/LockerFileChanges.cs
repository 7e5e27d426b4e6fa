/*
 * Index entries a locker gained, updated or lost. Each array defaults to empty, not null.
 */
namespace EvriLix.Data.FileIndex
{
    public class LockerFileChanges
    {
        public IndexFile[] AddedFiles { get; set; } = System.Array.Empty<IndexFile>();
        public IndexFile[] UpdatedFiles { get; set; } = System.Array.Empty<IndexFile>();
        public IndexFile[] RemovedFiles { get; set; } = System.Array.Empty<IndexFile>();
    }
}
