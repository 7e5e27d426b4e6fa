using System.Threading;
using System.Threading.Tasks;
using Melranex.SecureData;

namespace EvriLix.Shared.Contracts.Authentication;

/// <summary>
/// Service that updates key pair in the cloud
/// </summary>
public interface IUpdateKeyPairChain
{
    /// <summary>
    /// Update keypair in the cloud
    /// </summary>
    /// <param name="recoveryKey">SecureValue of the remote key</param>
    /// <param name="password">SecureValue of the encoded OS secret</param>
    Task UpdateKeyPair(SecureValue recoveryKey, SecureValue password, CancellationToken cancellationToken = default);
}
