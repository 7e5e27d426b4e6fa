using System.Threading;
using EvriLix.Shared.Contracts.Core;
using Windows.Networking.Connectivity;

namespace EvriLix.Core.Services;

/// <summary>
/// Reads connectivity from the WinRT Internet connection profile.
/// </summary>
public class ConnectivityChecker : IConnectivityChecker
{
    /// <summary>
    /// Determines whether the device has any connection to the Internet.
    /// </summary>
    public bool HasConnection(CancellationToken cancellationToken = default)
    {
        // A null profile means there is no Internet profile at all, so the device counts as
        // offline.
        var profile = NetworkInformation.GetInternetConnectionProfile();
        if (profile is null) return false;

        // Only full InternetAccess counts as connected. LocalAccess and ConstrainedInternetAccess
        // both return false.
        return profile.GetNetworkConnectivityLevel() is NetworkConnectivityLevel.InternetAccess;
    }

    /// <summary>
    /// Gets a networkIdentity from the active Internet connection profile.
    /// </summary>
    public string? GetNetworkIdentity(CancellationToken cancellationToken = default)
    {
        var profile = NetworkInformation.GetInternetConnectionProfile();
        if (profile is null) return null;

        // The identity joins adapter id and profile name with "|". If there is no adapter, the id
        // part is empty, giving for example "|Home".
        return $"{profile.NetworkAdapter?.NetworkAdapterId}|{profile.ProfileName}";
    }
}
