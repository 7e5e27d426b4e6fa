/*
 * Renews access tokens by posting a form-encoded refresh token to the token renew endpoint and
 * parsing the JSON reply into a RenewResponse. Device-bound sessions also send a device ID. Both
 * public methods build their form fields and pass them to one private helper that performs the
 * request.
 */
using EvriLix.Authentication.Contracts.Token;
using EvriLix.Authentication.Models.Token;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared;

namespace EvriLix.Authentication.Services.Token;

internal class TokenApiService : ITokenApiService {
    public const string TOKEN_RENEW_KEY = "renew_token";
    public const string DEVICE_ID_KEY = "device_id";

    private readonly TokenHttpClient _tokenHttpClient;

    public TokenApiService(TokenHttpClient tokenHttpClient) {
        _tokenHttpClient = tokenHttpClient;
    }

    public Task<RenewResponse> RenewToken(string refreshToken, DeviceIdentifier deviceId,
        CancellationToken cancellationToken = default) {
        return Renew(new Dictionary<string, string> {
            [TOKEN_RENEW_KEY] = refreshToken,
            [DEVICE_ID_KEY] = deviceId.Value.ToString()
        }, cancellationToken);
    }

    public Task<RenewResponse> RenewBootstrapToken(string refreshToken,
        CancellationToken cancellationToken = default) {
        // Bootstrap renewal differs from RenewToken only in leaving out the device_id field.
        return Renew(new Dictionary<string, string> {
            [TOKEN_RENEW_KEY] = refreshToken
        }, cancellationToken);
    }

    private async Task<RenewResponse> Renew(Dictionary<string, string> pairs, CancellationToken cancellationToken) {
        var formContent = new FormUrlEncodedContent(pairs);

        using var response = await _tokenHttpClient.PostAsync("v1/users/tokens/renew", formContent, cancellationToken);
        // A non-success status throws here, so the body is parsed as RenewResponse only for
        // successful replies.
        await response.EnsureSuccessStatusCodeWithErrorBody();

        return await response.Content.FromJsonToObject<RenewResponse>(cancellationToken: cancellationToken);
    }
}
