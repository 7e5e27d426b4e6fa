using System.Threading.Tasks;
using EvriLix.Data.FileIndex;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.FileIndex.Abstract
{
    /// <summary>
    /// Locker tree abstraction.
    /// </summary>
    public interface ILockerIndexManager
    {
        /// <summary>
        /// Subscribe to observe changes under desired path.
        /// </summary>
        /// <param name="path">Path to subscribe.</param>
        Task Subscribe(string path);

        /// <summary>
        /// Unsubscribe. Will no longer receive changes for this path.
        /// </summary>
        /// <param name="path">Path to subscribe.</param>
        Task Unsubscribe(string path);

        /// <summary>
        /// Load locker cache from file and populate this tree with entries.
        /// </summary>
        /// <param name="mountedPath">Locker mount path.</param>
        Task InitializeForMountedPath(string mountedPath);

        /// <summary>
        /// Clean up, stop watchers, stop broadcasting updates and drop file cache.
        /// </summary>
        Task UninitializeMountedPath();

        /// <summary>
        /// Return list of index files on path, Filter option applies to all subfolders and is not limited to level filter.
        /// Sorted case-insensitive and by file type (grouping).
        /// </summary>
        /// <param name="path">Path within locker to list.</param>
        /// <param name="recursionDepth">Specified recursion level. 2 is a default value. Zero will act as a default.</param>
        /// <param name="filter">Optional filter to filter file name.</param>
        IndexFile[] ListItemsOnPath(string path, int recursionDepth, string filter);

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
        /// <param name="files">File system info.</param>
        Task ProcessFileSystemContents(RalveRiaFileInfo[] files);

        /// <summary>
        /// Reconcile the cache with the aggregated changes received from the event broker. Usually, we will
        /// need to scan the parent folder(s) on the local disk to process these changes.
        /// </summary>
        /// <param name="lockerFileChanges">Aggregated changes from the event broker updates.</param>
        Task ProcessFileSystemChanges(AggregatedFileChanges lockerFileChanges);

        /// <summary>
        /// Process changes in data expected by the index, specifically Thumbnails / Icons of the file contents.
        /// </summary>
        /// <param name="fileIconChanges">File changes.</param>
        Task ProcessFileIconChanges(FileIconChanges[] fileIconChanges);

        /// <summary>
        /// Process the status of all changed files for events where it's not in the reconciliation exclusions.
        /// </summary>
        /// <param name="files">The files coming from the push/sync events.</param>
        Task ProcessFileStatusChanges(RalveRiaFileInfo[] files);
    }
}
