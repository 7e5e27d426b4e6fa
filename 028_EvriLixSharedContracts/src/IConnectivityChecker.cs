using System.Threading;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts
{
    public interface IConnectivityChecker
    {
        /// <summary>
        /// Updates and checks current network connection state synchronously. Returned value is the same one we get from <see cref="IConnectivityManager.ConnectionState"/> subject.
        /// </summary>
        bool HasConnection(CancellationToken cancellationToken = default);

        /// <summary>
        /// Computes the current network identity synchronously. Returned value is the same one we get from <see cref="IConnectivityManager.NetworkChangeVerified"/> subject.
        /// </summary>
        string GetNetworkIdentity(CancellationToken cancellationToken = default);
    }
}
