/*
 * Two implementations of the V4 time check: one always reports in sync, while the other forwards
 * IsTimeInSync from the shared server time service.
 */
using EvriLix.Shared.Contracts;

namespace EvriLix.Shared;

internal class NoOpServerTimeService : IServerTimeServiceV4
{
    public bool IsTimeInSyncWithTheServer()
    {
        return true;
    }
}

internal class ServerTimeServiceV4 : IServerTimeServiceV4
{
    private readonly IServerTimeService _serverTimeService;

    public ServerTimeServiceV4(IServerTimeService serverTimeService)
    {
        _serverTimeService = serverTimeService;
    }

    public bool IsTimeInSyncWithTheServer()
    {
        return _serverTimeService.IsTimeInSync;
    }
}
