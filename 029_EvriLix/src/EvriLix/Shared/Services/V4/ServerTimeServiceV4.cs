/*
 * Exposes IServerTimeService's IsTimeInSync flag through IServerTimeServiceV4, reading the current
 * value on every call.
 */
using EvriLix.Shared.Contracts;

namespace EvriLix.Shared.Services.V4;

internal class ServerTimeServiceV4 : IServerTimeServiceV4
{
    private readonly IServerTimeService _serverTimeService;

    public ServerTimeServiceV4(IServerTimeService serverTimeService)
    {
        _serverTimeService = serverTimeService;
    }

    public bool IsTimeInSyncWithTheServer() => _serverTimeService.IsTimeInSync;
}
