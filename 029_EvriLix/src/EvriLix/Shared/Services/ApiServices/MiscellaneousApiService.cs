/*
 * Fetches the server's time from the backend with a single GET on a relative path, checking the
 * status before the JSON body is turned into a ServerTimeResponse.
 */
using System.Net.Http.Json;
using EvriLix.Shared.Contracts.ApiServices;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared;

namespace EvriLix.Shared.Services.ApiServices;

internal class MiscellaneousApiService : IMiscellaneousApiService
{
    private readonly BackendHttpClient _httpClient;

    public MiscellaneousApiService(BackendHttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<ServerTimeResponse> GetServerTime(CancellationToken token = default)
    {
        const string uriPath = "v1/server/time";

        using var response = await _httpClient.GetAsync(uriPath, token);
        await response.EnsureSuccessStatusCodeWithErrorBody();

        // Deserialization gets the same token, so cancelling stops the body read as well as the
        // request.
        return await response.Content.FromJsonToObject<ServerTimeResponse>(cancellationToken: token);
    }
}
