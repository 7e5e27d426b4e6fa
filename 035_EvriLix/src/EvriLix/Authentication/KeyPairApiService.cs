/*
 * Calls the backend's user-identity endpoints through the silent HTTP client: reading the list of
 * identities, creating one, and replacing one. Each method checks the response with
 * EnsureSuccessStatusCodeWithErrorBody before reading any body. Request and response bodies go
 * through the shared JSON helpers. Reads and creates use the v2 path, while the update uses v3
 * with PUT.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using EvriLix.Shared;
using EvriLix.Shared.Core;

namespace EvriLix.Authentication;

internal class KeyPairApiService(BackendHttpClientSilent httpClientSilent) : IKeyPairApiService
{
    public async Task<VaultIdentityResponse[]> GetUserIdentitiesSilent(CancellationToken token = default)
    {
        using var response = await httpClientSilent.GetAsync("v2/users/identities", token);
        await response.EnsureSuccessStatusCodeWithErrorBody();
        return await response.Content.FromJsonToObject<VaultIdentityResponse[]>(cancellationToken: token);
    }

    public async Task<VaultIdentityResponse[]> CreateUserIdentity(VaultIdentityRequest identity, CancellationToken token = default)
    {
        var stringContent = await identity.FromObjectToJson(cancellationToken: token);
        using var stringHttpContent = new StringContent(stringContent, new MediaTypeHeaderValue("application/json"));
        using var response = await httpClientSilent.PostAsync("v2/users/identities", stringHttpContent, token);
        await response.EnsureSuccessStatusCodeWithErrorBody();
        // Creation answers with the same array shape as the read endpoint.
        return await response.Content.FromJsonToObject<VaultIdentityResponse[]>(cancellationToken: token);
    }

    public async Task UpdateUserIdentity(VaultIdentityUpdateRequest identity, DateTimeOffset dateOffset, CancellationToken token = default)
    {
        var stringContent = await identity.FromObjectToJson(cancellationToken: token);
        // A hand-built request is used because the update needs a per-request header, which
        // PutAsync cannot add.
        using var message = new HttpRequestMessage(HttpMethod.Put, "v3/users/identities");
        message.Content = new StringContent(stringContent, new MediaTypeHeaderValue("application/json"));
        // The offset is sent as whole Unix seconds, so any sub-second part is dropped.
        message.Headers.Add("X-Authorization-Timestamp", dateOffset.ToUnixTimeSeconds().ToString());
        using var response = await httpClientSilent.SendAsync(message, token);
        await response.EnsureSuccessStatusCodeWithErrorBody();
    }
}
