/*
 * Reads Windows' current internet connection profile on every call and reports whether it has
 * internet access, plus an identity string for the network. Each good read is remembered. When
 * Windows throws a COMException, the last good read is returned instead.
 */
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using Windows.Networking.Connectivity;

namespace EvriLix.Core;

public class ConnectivityChecker : IConnectivityChecker
{
    private readonly ILogger<ConnectivityChecker> _logger;

    // The last read that worked.
    // volatile: read by callers on other threads.
    private volatile NetworkState _lastKnown = new(true, null);

    public ConnectivityChecker(ILogger<ConnectivityChecker> logger)
    {
        _logger = logger;
    }

    public bool HasConnection(CancellationToken cancellationToken = default)
    {
        return Read().IsOnline;
    }

    public string? GetNetworkIdentity(CancellationToken cancellationToken = default)
    {
        return Read().Identity;
    }

    /// <summary>
    /// If no read has succeeded yet, the fallback is online with a null identity.
    /// </summary>
    private NetworkState Read()
    {
        try
        {
            var profile = NetworkInformation.GetInternetConnectionProfile();

            // No profile means offline with no identity. A profile counts as online only at the
            // InternetAccess level. Its identity joins the adapter id and profile name with "|",
            // so switching adapter or profile changes it.
            var state = profile == null
                ? new NetworkState(false, null)
                : new NetworkState(
                    profile.GetNetworkConnectivityLevel() == NetworkConnectivityLevel.InternetAccess,
                    $"{profile.NetworkAdapter?.NetworkAdapterId}|{profile.ProfileName}");

            // Stored only after a successful read, so a COMException never replaces it.
            _lastKnown = state;
            return state;
        }
        catch (COMException ex)
        {
            // Keep acting on the last known state rather than going "offline".
            _logger.LogDebug(ex,
                "Windows did not report the current network. Keeping the last known state.");
            return _lastKnown;
        }
    }

    private sealed record NetworkState(bool IsOnline, string? Identity);
}
