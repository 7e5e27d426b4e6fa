/*
 * Meets the unlocker contract by doing nothing: Unlock ignores its key pair and returns an already
 * completed task.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Authentication;

internal class NoOpRalveRiaUnlocker : IRalveRiaUnlocker
{
    public Task Unlock(UserKeyPair unlockedKeyPair, CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }
}
