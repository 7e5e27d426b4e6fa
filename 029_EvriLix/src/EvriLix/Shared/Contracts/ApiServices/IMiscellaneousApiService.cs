/*
 * Declares one cancellable asynchronous call that retrieves a server time response.
 */
using EvriLix.Shared;

namespace EvriLix.Shared.Contracts.ApiServices;

internal interface IMiscellaneousApiService
{
    Task<ServerTimeResponse> GetServerTime(CancellationToken token = default);
}
