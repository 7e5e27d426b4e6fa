/*
 * Exposes two events: one for watcher events and one for file-system changes.
 */
namespace EvriLix.Data.Client.Contracts
{
    using System;

    using EvriLix.Data.Events;

    public interface IFileSystemEventSource
    {
        event EventHandler<WatcherEventArgs> WatcherEventFired;

        event EventHandler<FileSystemChangeArgs> FileSystemChanged;
    }
}
