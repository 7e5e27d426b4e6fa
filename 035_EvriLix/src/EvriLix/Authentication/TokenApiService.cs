/*
 * Exchanges a refresh token for a new access and refresh pair by posting a form to the renew
 * endpoint. The device-bound variant adds a device id field, and the bootstrap variant sends only
 * the refresh token. Both variants share Renew, which adds the client header, checks the response
 * status and parses RenewResponse from the JSON body.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Core;
namespace EvriLix.Authentication;

internal class TokenApiService(TokenHttpClient tokenHttpClient) : ITokenApiService
{
    public const string TOKEN_RENEW_KEY = "renew_token";
    public const string DEVICE_ID_KEY = "device_id";

    public Task<RenewResponse> RenewToken(string refreshToken, DeviceIdentifier deviceId, CancellationToken cancellationToken = default) =>
        Renew(new Dictionary<string, string>
        {
            [TOKEN_RENEW_KEY] = refreshToken,
            [DEVICE_ID_KEY] = deviceId.Value.ToString()
        }, cancellationToken);

    public Task<RenewResponse> RenewBootstrapToken(string refreshToken, CancellationToken cancellationToken = default) =>
        Renew(new Dictionary<string, string>
        {
            [TOKEN_RENEW_KEY] = refreshToken
        }, cancellationToken);

    private async Task<RenewResponse> Renew(Dictionary<string, string> pairs, CancellationToken cancellationToken)
    {
        // The request, and the form content it owns, are disposed when the method returns.
        using var request = new HttpRequestMessage(HttpMethod.Post, "v1/users/tokens/renew")
        {
            Content = new FormUrlEncodedContent(pairs)
        };
        request.Headers.Add("X-EvriLix-Client", ApiConstants.CLIENT_HEADER_VALUE);

        using var response = await tokenHttpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
        // The status is checked before the body is read, so error responses are not parsed as
        // RenewResponse.
        await response.EnsureSuccessStatusCodeWithErrorBody().ConfigureAwait(false);
        return await response.Content.FromJsonToObject<RenewResponse>(cancellationToken: cancellationToken);
    }
}
