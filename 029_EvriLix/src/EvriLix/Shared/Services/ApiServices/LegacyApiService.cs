/*
 * Reads two per-user resources from the backend through the shared BackendHttpClient: a containers
 * count and an array of legacy keychains. Both methods follow the same order: GET the relative
 * path, check the status, then deserialize the body into the response type.
 */
using System.Net.Http.Json;
using EvriLix.Shared.Contracts.ApiServices;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared;

namespace EvriLix.Shared.Services.ApiServices;

internal class LegacyApiService : ILegacyApiService
{
    private readonly BackendHttpClient _backendHttpClient;

    public LegacyApiService(BackendHttpClient backendHttpClient)
    {
        _backendHttpClient = backendHttpClient;
    }

    public async Task<ContainersCountResponse> GetContainersCount(CancellationToken cancellationToken = default)
    {
        const string uriPath = "v1/users/containers/count";

        // The response is disposed only after the awaited body read below finishes, so the content
        // stream stays open for deserialization.
        using var response = await _backendHttpClient.GetAsync(uriPath, cancellationToken);
        await response.EnsureSuccessStatusCodeWithErrorBody();

        return await response.Content.FromJsonToObject<ContainersCountResponse>(cancellationToken: cancellationToken);
    }

    public async Task<LegacyKeychainResponse[]> GetLegacyKeychains(CancellationToken cancellationToken = default)
    {
        const string uriPath = "v1/users/keychains";

        using var response = await _backendHttpClient.GetAsync(uriPath, cancellationToken);
        await response.EnsureSuccessStatusCodeWithErrorBody();

        return await response.Content.FromJsonToObject<LegacyKeychainResponse[]>(cancellationToken: cancellationToken);
    }
}
