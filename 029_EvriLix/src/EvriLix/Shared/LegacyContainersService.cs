/*
 * Reports whether legacy data exists by asking the legacy API service for the container count and
 * for the legacy keychains.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.Shared.Contracts.ApiServices;

namespace EvriLix.Shared;

internal class LegacyContainersService(ILegacyApiService legacyApiService) : ILegacyContainersService
{
    public async Task<bool> LegacyContainersExist(CancellationToken cancellationToken = default)
    {
        var container = await legacyApiService.GetContainersCount(cancellationToken);
        // True only when at least one container is counted.
        return container.Count > 0;
    }

    public async Task<bool> LegacyKeychainExists(CancellationToken cancellationToken = default)
    {
        var keychain = await legacyApiService.GetLegacyKeychains(cancellationToken);
        // True when at least one keychain is returned; an empty array gives false.
        return keychain.Length > 0;
    }
}
