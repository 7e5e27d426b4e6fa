/*
 * Turns two legacy API queries into yes/no answers: whether any legacy containers exist and
 * whether any legacy keychain exists. The cancellation token is passed straight through to each
 * API call.
 */
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts.ApiServices;
using EvriLix.Shared.Contracts.LegacyContainers;

namespace EvriLix.Shared.Services;

internal class LegacyContainersService : ILegacyContainersService
{
    private readonly ILegacyApiService _legacyApiService;

    public LegacyContainersService(ILegacyApiService legacyApiService)
    {
        _legacyApiService = legacyApiService;
    }

    public async Task<bool> LegacyContainersExist(CancellationToken cancellationToken = default)
    {
        var containersCount = await _legacyApiService.GetContainersCount(cancellationToken);

        // A reported count of zero means no containers.
        return containersCount.Count > 0;
    }

    public async Task<bool> LegacyKeychainExists(CancellationToken cancellationToken = default)
    {
        var legacyKeychains = await _legacyApiService.GetLegacyKeychains(cancellationToken);

        // An empty keychain array means none exists.
        return legacyKeychains.Length != 0;
    }
}
