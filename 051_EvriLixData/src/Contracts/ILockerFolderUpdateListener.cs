/*
 * Contract for watching a locker folder. A caller starts watching a given path, then stops and
 * disposes the listener. Watcher and change events each come as a plain event and an ExceptIgnored
 * event, and paths can be added to the ignore list one at a time or in bulk.
 */
using EvriLix.Data.Events;
using System;
using System.Collections.Generic;

namespace EvriLix.Data.Contracts
{
    public interface ILockerFolderUpdateListener : IDisposable
    {
        event EventHandler<WatcherEventArgs> WatcherEventFired;
        event EventHandler<WatcherEventArgs> WatcherExceptIgnoredFilesEventFired;
        event EventHandler<FileSystemChangeArgs> FileSystemChanged;
        event EventHandler<FileSystemChangeArgs> FileSystemExceptIgnoredChanged;
        void StartFileSystemWatcher(string monitoringPath);
        void Stop();
        bool IsCacheClear { get; }
        bool IsActivelyUsed { get; }
        void AddFileToIgnoreList(string path);
        void AddFilesToIgnoreList(IEnumerable<string> paths);
    }
}
