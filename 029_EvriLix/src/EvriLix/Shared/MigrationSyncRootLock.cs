using EvriLix.Shared.Contracts;

namespace EvriLix.Shared;

public class MigrationSyncRootLock : IMigrationSyncRootLock
{
    private volatile bool _unlocked;

    /// <summary>
    /// The lock is held from construction until Unlock; it is never locked again.
    /// </summary>
    public bool IsLocked => !_unlocked;

    /// <summary>
    /// Releases the sync-root lock. MigrationService calls this right before
    /// the local migration starts.
    /// </summary>
    public void Unlock() => _unlocked = true;
}
