/*
 * Declares the token renewal calls. One sends a refresh token together with a device identifier.
 * The other renews a bootstrap token from the refresh token alone.
 */
using EvriLix.Authentication.Models.Token;
using EvriLix.Shared.Contracts.V4;

namespace EvriLix.Authentication.Contracts.Token;

internal interface ITokenApiService
{
    public Task<RenewResponse> RenewToken(string refreshToken, DeviceIdentifier deviceId, CancellationToken cancellationToken = default);
    public Task<RenewResponse> RenewBootstrapToken(string refreshToken, CancellationToken cancellationToken = default);
}
