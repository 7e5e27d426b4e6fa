/*
 * Declares synchronous notifications that take either file system change arguments or watcher
 * event arguments.
 */
using EvriLix.Data.Events;

namespace EvriLix.Core.Contracts.FileSystem
{
    public interface IFileSystemNotificationService
    {
        void NotifyFileSystemChanged(FileSystemChangeArgs fileSystemEventArgs);

        void NotifyWatcherEventFired(WatcherEventArgs watcherEventArgs);
    }
}
