using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts.V4;

namespace EvriLix.Shared.Contracts.Authentication;

/// <summary>
/// Service for renewing tokens
/// </summary>
public interface ITokenRenewService
{
    /// <summary>
    /// Renew user's OAuth tokens.
    /// </summary>
    /// <returns>bool - returns true if renewing the OAuth tokens succeeded</returns>
    Task<bool> TryRenewToken(CancellationToken token = default);

    /// <summary>
    /// Bind device to user to restore lost M2M tokens.
    /// </summary>
    Task<bool> TryBindDevice(DeviceIdentifier deviceId, CancellationToken token = default);
}
