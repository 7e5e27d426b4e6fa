/*
 * Unlocks with an already unlocked UserKeyPair; cancellation is optional.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts.V4;

public interface IRalveRiaUnlocker
{
    Task Unlock(UserKeyPair unlockedKeyPair, CancellationToken cancellationToken = default);
}
