/*
 * Unlocker that does nothing: Unlock returns an already completed task and ignores its arguments.
 */
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Data;

namespace EvriLix.Authentication.V4;

internal class NoOpRalveRiaUnlocker(
) : IRalveRiaUnlocker
{
    public Task Unlock(UserKeyPair unlockedKeyPair, CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }
}
