using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Contracts
{
    /// <summary>
    /// Connectivity management with Reactive Extensions
    /// </summary>
    public interface IConnectivityManager
    {
        /// <summary>
        /// Gets observable and indicates whether any network connection is available.
        /// </summary>
        /// <remarks>
        ///  We remember the last value of “connection state” to avoid doing a service requests to validate the connectivity state on subscription,
        /// </remarks>
        Observable<bool> ConnectionState { get; }

        /// <summary>
        /// Gets network connectivity state change verification. In most cases verification allows us to prevent false-triggering of connection status.
        /// </summary>
        Observable<bool> NetworkChangeVerified { get; }

        /// <summary>
        /// Performs a network connectivity and state-related APIs check. Could be triggered automatically by system network "up/down" notifications or when a CloudStateErrorHandler is executed (and a relevant error was sent by the underlying services).
        /// </summary>
        void CheckConnection();
    }
}
