/*
 * Sends the two backend calls of the browser sign-in: starting an OAuth attempt and exchanging its
 * result for tokens. Each serializes the request to JSON, posts it through the silent backend
 * client, throws on a non-success status with the error body, and deserializes the reply.
 */
using System.Net.Http.Headers;
using EvriLix.Shared;
using EvriLix.Shared.Core;

namespace EvriLix.Authentication;

internal class OAuthApiService : IOAuthApiService
{
    private readonly BackendHttpClientSilent _httpClientSilent;

    public OAuthApiService(BackendHttpClientSilent httpClientSilent)
    {
        _httpClientSilent = httpClientSilent;
    }

    public async Task<LoginResponse> InitiateOAuthFlow(
        LoginRequest loginRequest,
        CancellationToken cancellationToken = default)
    {
        var loginRequestJson = await loginRequest.FromObjectToJson(cancellationToken: cancellationToken)
            .ConfigureAwait(false);

        var request = new HttpRequestMessage(HttpMethod.Post, "v1/users/oauth/login")
        {
            Content = new StringContent(loginRequestJson, new MediaTypeHeaderValue("application/json"))
        };

        // Only the initiation request carries this client header; the token exchange below posts
        // without it.
        request.Headers.Add("X-EvriLix-Client", ApiConstants.CLIENT_HEADER_VALUE);

        using var response = await _httpClientSilent.SendAsync(
            request,
            cancellationToken).ConfigureAwait(false);
        // A non-success response throws here, before any attempt to read the body as a
        // LoginResponse.
        await response.EnsureSuccessStatusCodeWithErrorBody().ConfigureAwait(false);
        return await response.Content.FromJsonToObject<LoginResponse>(
            cancellationToken: cancellationToken);
    }

    public async Task<TokenResponse> GetToken(
        TokenRequest tokenRequest,
        CancellationToken cancellationToken = default)
    {
        var tokenRequestJson = await tokenRequest
            .FromObjectToJson(cancellationToken: cancellationToken);

        // Unlike InitiateOAuthFlow, this method does not use ConfigureAwait(false) on its awaits.
        using var response = await _httpClientSilent.PostAsync(
            "v2/users/oauth/token",
            new StringContent(tokenRequestJson, new MediaTypeHeaderValue("application/json")),
            cancellationToken);
        await response.EnsureSuccessStatusCodeWithErrorBody();

        return await response.Content.FromJsonToObject<TokenResponse>(
            cancellationToken: cancellationToken);
    }
}
