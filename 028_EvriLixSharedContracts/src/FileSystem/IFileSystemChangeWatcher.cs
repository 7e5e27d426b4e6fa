/*
 * Starts and stops watching the sync root for file system changes.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts.FileSystem;

public interface IFileSystemChangeWatcher
{
    void StartWatchingRoot();
    void StopWatchingRoot();
}
