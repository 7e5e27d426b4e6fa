/*
 * Adds the storage side of tokens to the token provider: the current device id, loading, deleting,
 * and saving bootstrap or device-bound access tokens, each with a refresh token.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.V4;
using OneOf;
using OneOf.Types;

namespace EvriLix.Authentication;

internal interface ITokenManager : ITokenProvider
{
    DeviceIdentifier? CurrentDeviceId { get; }

    OneOf<Success, NotFound> RetrieveTokens();

    void SaveBootstrapToken(BootstrapToken accessToken, string refreshToken);

    void SaveDeviceBoundToken(DeviceBoundToken accessToken, string refreshToken);

    void DeleteTokens();
}
