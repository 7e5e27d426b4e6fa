/*
 * Extends ITokenProvider with token storage. The device identifier may be null, and retrieval
 * yields either Success or NotFound. Bootstrap and device-bound access tokens are each saved with
 * their refresh token, and stored tokens can be deleted.
 */
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.V4;
using OneOf;
using OneOf.Types;

namespace EvriLix.Authentication.Contracts.Token;

internal interface ITokenManager : ITokenProvider
{
    DeviceIdentifier? CurrentDeviceId { get; }

    OneOf<Success, NotFound> RetrieveTokens();
    void SaveBootstrapToken(BootstrapToken accessToken, string refreshToken);
    void SaveDeviceBoundToken(DeviceBoundToken accessToken, string refreshToken);
    void DeleteTokens();
}
