namespace EvriLix.Shared.Contracts;

/// <summary>
/// Process-scoped gate that blocks filesystem watcher processing while a
/// migration is in progress. When locked, <see cref="IFileSystemChangeWatcher"/>
/// pauses, preventing reconciliation from touching in-flight placeholders.
/// </summary>
public interface IMigrationSyncRootLock
{
    /// <summary>
    /// The lock can only be released through this interface, never taken.
    /// </summary>
    bool IsLocked { get; }

    void Unlock();
}
