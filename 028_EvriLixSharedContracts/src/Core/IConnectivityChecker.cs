namespace EvriLix.Shared.Contracts.Core;

/// <summary>
/// Provide connectivity checks functionality.
/// </summary>
public interface IConnectivityChecker
{
    /// <summary>
    /// Checks if there is an available Internet connection.
    /// </summary>
    /// <returns>Return true if any network connection is found, otherwise false.</returns>
    bool HasConnection(CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns computed identity of active network connection.
    /// </summary>
    string GetNetworkIdentity(CancellationToken cancellationToken = default);
}
