/*
 * Reports whether the migration sync root lock is held and releases it.
 */
namespace EvriLix.Shared.Contracts.Migration;

public interface IMigrationSyncRootLock
{
    bool IsLocked { get; }

    void Unlock();
}
