using System;
using System.Threading.Tasks;
using EvriLix.Data.FileIndex;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.FileIndex.Abstract
{
    /// <summary>
    /// Locker tree abstraction.
    /// </summary>
    public interface ITrashBinIndexManager
    {
        /// <summary>
        /// Subscribe to observe changes under the Trash Bin.
        /// </summary>
        Task Subscribe();

        /// <summary>
        /// Unsubscribe. Will no longer receive changes for Trash Bin.
        /// </summary>
        Task Unsubscribe();

        /// <summary>
        /// Return list of index files on Trash Bin with optional file-based filtering.
        /// Sorted case-insensitive and by file type (grouping).
        /// </summary>
        IndexFile[] ListItems(string filter);

        /// <summary>
        /// Situational use of FindItemByPath. Do Not Use This! Only in excepetional cases where you need fakePaths!
        /// </summary>
        /// <param name="path">Path to find.</param>
        IndexFile FindItemByPath(string path);

        /// <summary>
        /// Get the total size of all leaves.
        /// </summary>
        Task<long> GetTotalSize();

        /// <summary>
        /// Reconcile the cache with the currently present file system information.
        /// </summary>
        /// <param name="lockerId">Locker the content belongs to.</param>
        /// <param name="treeMetadataNodes">File tree metadata from Core.</param>
        Task ProcessFileSystemContents(
            Guid lockerId,
            RalveRiaTreeMetadataNodeInfo[] treeMetadataNodes);

        /// <summary>
        /// Broadcast entire Trash Bin tree. Used when locker is deleted permanently, emptied from edited.
        /// </summary>
        Task BroadcastTrashBinContentsChange();
    }
}
