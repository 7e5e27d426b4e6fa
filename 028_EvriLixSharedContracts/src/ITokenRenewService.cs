/*
 * Renews the token and binds or unbinds a device asynchronously, each returning a bool; all three
 * accept an optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts.V4;

namespace EvriLix.Shared.Contracts;

public interface ITokenRenewService
{
    Task<bool> TryRenewToken(CancellationToken token = default);

    Task<bool> TryBindDevice(DeviceIdentifier deviceId, CancellationToken token = default);

    Task<bool> TryUnbindDevice(CancellationToken token = default);
}
