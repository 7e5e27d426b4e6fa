/*
 * Server-time check that always reports the clock as in sync.
 */
using EvriLix.Shared.Contracts;

namespace EvriLix.Shared.Services.V4;

internal class NoOpServerTimeService : IServerTimeServiceV4
{
    public bool IsTimeInSyncWithTheServer() => true;
}
