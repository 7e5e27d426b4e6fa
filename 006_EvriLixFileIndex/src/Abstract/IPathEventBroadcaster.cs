using System;
using System.Threading.Tasks;
using EvriLix.Data.FileIndex;
using EvriLix.Data.Lockers;

namespace EvriLix.FileIndex.Abstract
{
    /// <summary>
    /// Path event broadcaster abstraction.
    /// </summary>
    public interface IPathEventBroadcaster
    {
        /// <summary>
        /// Broadcasting files updates (info, additional properties, meta).
        /// </summary>
        /// <param name="lockerId">Locker id.</param>
        /// <param name="subscribedPath">Subscribed path.</param>
        /// <param name="fileIndexChanges">Files updates collection.</param>
        /// <param name="totalLockerSize">New locker size after changes.</param>
        /// <returns>Broadcast job.</returns>
        Task BroadcastFilesChanges(
            Guid lockerId,
            string subscribedPath,
            FileIndexChanges fileIndexChanges,
            long totalLockerSize);

        /// <summary>
        /// Broadcasting collection of all files for a provided locker and path.
        /// </summary>
        /// <param name="lockerId">Locker id.</param>
        /// <param name="subscribedPath">Subscribed path.</param>
        /// <param name="indexFiles">All files in a given path.</param>
        /// <param name="totalLockerSize">New locker size after changes.</param>
        /// <returns>Broadcast job.</returns>
        Task BroadcastPathContentsReset(
            Guid lockerId,
            string subscribedPath,
            IndexFile[] indexFiles,
            long totalLockerSize);

        /// <summary>
        /// Broadcasting collection of all file status changes for a provided locker and path.
        /// </summary>
        /// <param name="lockerId">Locker id.</param>
        /// <param name="subscribedPath">Subscribed path.</param>
        /// <param name="changes">Files changes for a given path.</param>
        /// <returns>Broadcast job.</returns>
        Task BroadcastFileStatusChange(Guid lockerId, string subscribedPath, FileStatusChange[] changes);
    }
}
