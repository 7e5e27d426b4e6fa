/*
 * The lock starts locked and stays unlocked once Unlock is called, with no way to relock it.
 */
using EvriLix.Shared.Contracts.Migration;

namespace EvriLix.Shared.Services.Migration;

public class MigrationSyncRootLock : IMigrationSyncRootLock
{
    private volatile bool _unlocked;

    public bool IsLocked => !_unlocked;

    public void Unlock() => _unlocked = true;
}
