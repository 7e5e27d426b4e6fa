using System.Collections.Generic;
using System.Threading.Tasks;

using EvriLix.Core.Communication.Models;
using EvriLix.Data.Enums;

namespace EvriLix.Core.Contracts.FileSystem
{
    /// <summary>
    /// This service is used while FileSystemChangeInterceptor is sitting in tray communicating with
    /// user app.
    /// </summary>
    public interface IFileSystemEventIpcService
    {
        /// <summary>
        /// Forwards one file system change across processes to the user app.
        /// </summary>
        Task NotifyFileSystemChanged(FileSystemChangeRequest request);
        /// <summary>
        /// Sends totals of watcher events keyed by change type; the ulong counts mean a value is a
        /// count, not a single event.
        /// </summary>
        Task NotifyWatcherEventFired(Dictionary<FileSystemChangeType, ulong> watcherEventCounts);
    }
}
