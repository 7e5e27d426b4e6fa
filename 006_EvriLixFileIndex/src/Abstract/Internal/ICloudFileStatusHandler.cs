using System.Threading.Tasks;
using EvriLix.Data.Enums;
using EvriLix.Data.FileIndex;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.FileIndex.Abstract.Internal
{
    /// <summary>
    /// Keeps file statuses in the tree consistent. After a file's own status is updated, its
    /// ancestors are recalculated, because folder status depends on the state of their children.
    /// The single-file and multi-file methods return the resulting changes for broadcasting.
    /// UpdateAllFileStatus returns nothing, so callers must broadcast bulk switches themselves.
    /// Every method takes the locker status, because the result depends on whether the locker is
    /// opened or locked.
    /// </summary>
    public interface ICloudFileStatusHandler
    {

        /// <summary>
        /// Will match existing item in the index, update its status/details, take its ancestors and recalculate their status.
        /// </summary>
        /// <param name="fileTree">An instance of a locker tree.</param>
        /// <param name="file">File status update info struct.</param>
        FileStatusChange[] UpdateSingleFileStatus(
            ILockerFileTree fileTree,
            RalveRiaFileInfo file,
            LockerStatus lockerStatus
        );

        /// <summary>
        /// Will match existing items in the index, update their status/details, take their ancestors and recalculate their statuses.
        /// </summary>
        /// <param name="fileTree">An instance of a locker tree.</param>
        /// <param name="files">File status update info structs.</param>
        /// <param name="lockerStatus">The status of the current locker (opened, locked...)</param>
        Task<FileStatusChange[]> UpdateMultipleFilesStatus(
            ILockerFileTree fileTree,
            RalveRiaFileInfo[] files,
            LockerStatus lockerStatus
        );

        /// <summary>
        /// Will switch all items in the index to a single status. Used when all files are encrypted/decrypted
        /// at the same time e.g. after an initial upload or locker locking.
        /// </summary>
        /// <param name="fileTree">An instance of a locker tree.</param>
        /// <param name="newStatus">The admissible FileStatus value.</param>
        /// <param name="lockerStatus">The status of the current locker (opened, locked...)</param>
        Task UpdateAllFileStatus(
            ILockerFileTree fileTree,
            FileStatus newStatus,
            LockerStatus lockerStatus
        );

        /// <summary>
        /// Will recalculate the `FileStatus` for folders only (FileType.Directory) based on the `isLocked` state of their children.
        /// </summary>
        /// <param name="fileTree">An instance of a locker tree.</param>
        /// <param name="lockerStatus">The status of the current locker (opened, locked...)</param>
        Task RecalculateFolderStatuses(ILockerFileTree fileTree, LockerStatus lockerStatus);
    }
}
