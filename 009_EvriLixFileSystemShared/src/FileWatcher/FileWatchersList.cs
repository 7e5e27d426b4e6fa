/*
 * Holds one process-wide concurrent map from string keys to locker folder update listeners.
 */
using EvriLix.Data.Contracts;
using System.Collections.Concurrent;

namespace EvriLix.FileSystem.Shared.FileWatcher;

public static class FileWatchersList
{
    public static ConcurrentDictionary<string, ILockerFolderUpdateListener> List = new();
}
