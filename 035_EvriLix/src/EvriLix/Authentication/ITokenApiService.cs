using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.V4;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Authentication;

internal interface ITokenApiService
{
    /// <summary>
    /// Issues a refresh_token grant bound to the supplied device.
    /// </summary>
    public Task<RenewResponse> RenewToken(string refreshToken, DeviceIdentifier deviceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Issues a refresh_token grant without device metadata.
    /// </summary>
    public Task<RenewResponse> RenewBootstrapToken(string refreshToken, CancellationToken cancellationToken = default);
}
