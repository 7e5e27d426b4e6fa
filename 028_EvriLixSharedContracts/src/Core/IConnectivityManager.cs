using R3;

namespace EvriLix.Shared.Contracts.Core;

/// <summary>
/// A manager that monitors connectivity state and emits related events.
/// </summary>
public interface IConnectivityManager
{
    /// <summary>
    /// Connection state updates.
    /// </summary>
    Observable<bool> ConnectionState { get; }

    /// <summary>
    /// Represents if network change provides a new network type (ex. Wi-fi on or off).
    /// False - no new network.
    /// True - new network.
    /// Can be used to decide if need to verify connectivity.
    /// </summary>
    Observable<bool> NetworkChangeVerified { get; }

    /// <summary>
    /// Invokes manual connectivity check.
    /// </summary>
    void CheckConnection();
}
