/*
 * Wraps the backend key-value storage endpoints: read one entry by key, create an entry, and patch
 * an entry's value. Each call sends its request, checks the status, and returns the entry as the
 * backend sends it back.
 */
using System.Net.Http.Json;
using EvriLix.Shared.Contracts.ApiServices;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared;

namespace EvriLix.Shared.Services.ApiServices;

internal class SettingsApiService : ISettingsApiService
{
    private readonly BackendHttpClient _httpClient;

    public SettingsApiService(BackendHttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<StorageKeyValuePair> GetStorageValue(string key, CancellationToken token = default)
    {
        // The key becomes the last path segment as given, so key "theme" requests
        // v1/storage/kv/theme.
        var uriPath = $"v1/storage/kv/{key}";

        using var response = await _httpClient.GetAsync(uriPath, token);
        await response.EnsureSuccessStatusCodeWithErrorBody();

        return await response.Content.FromJsonToObject<StorageKeyValuePair>(cancellationToken: token);
    }

    public async Task<StorageKeyValuePair> SetStorageValue(StorageKeyValuePair keyValuePair, CancellationToken token = default)
    {
        const string uriPath = "v1/storage/kv";

        // Creation POSTs the whole pair, key included, to the collection path rather than a
        // per-key path.
        using var response = await _httpClient.PostAsJsonAsync(uriPath, keyValuePair, token);
        await response.EnsureSuccessStatusCodeWithErrorBody();

        return await response.Content.FromJsonToObject<StorageKeyValuePair>(cancellationToken: token);
    }

    public async Task<StorageKeyValuePair> UpdateStorageValue(string key, StorageValue storageValue, CancellationToken token = default)
    {
        var uriPath = $"v1/storage/kv/{key}";

        // Update PATCHes only the value; the key travels in the path, not the body.
        using var response = await _httpClient.PatchAsJsonAsync(uriPath, storageValue, token);
        await response.EnsureSuccessStatusCodeWithErrorBody();

        return await response.Content.FromJsonToObject<StorageKeyValuePair>(cancellationToken: token);
    }
}
