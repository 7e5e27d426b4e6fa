using System;
using System.Threading.Tasks;
using EvriLix.Data.FileIndex;
using EvriLix.Data.Lockers;

namespace EvriLix.FileIndex.Abstract
{
    /// <summary>
    /// Path subscription manager abstraction.
    /// </summary>
    public interface IPathSubscriptionManager
    {
        /// <summary>
        /// Add subscriber.
        /// </summary>
        /// <param name="lockerId">Locker id.</param>
        /// <param name="path">Path to subscribe.</param>
        Task Subscribe(Guid lockerId, string path);

        /// <summary>
        /// Remove subscriber.
        /// </summary>
        /// <param name="lockerId">Locker id.</param>
        /// <param name="path">Path to unsubscribe.</param>
        Task Unsubscribe(Guid lockerId, string path);

        /// <summary>
        /// Handle files change (file or folder). Broadcasts event.
        /// </summary>
        /// <param name="lockerId">Locker id.</param>
        /// <param name="fileIndexChanges">File changes data.</param>
        /// <param name="totalLockerSize">New locker size after changes.</param>
        Task HandleFilesChange(
            Guid lockerId,
            FileIndexChanges fileIndexChanges,
            long totalLockerSize);

        /// <summary>
        /// Handle entire locker path changes. Broadcasts event.
        /// </summary>
        /// <param name="lockerId">Locker id.</param>
        /// <param name="indexFiles">A collection of files.</param>
        /// <param name="totalLockerSize">New locker size after changes.</param>
        Task HandleLockerContentsReset(
            Guid lockerId,
            IndexFile[] indexFiles,
            long totalLockerSize);

        /// <summary>
        /// Handle file status changes. Broadcasts event.
        /// </summary>
        /// <param name="lockerId">Locker id.</param>
        /// <param name="changes">A collection of file status changes.</param>
        Task HandleFileStatusChange(Guid lockerId, FileStatusChange[] changes);
    }
}
