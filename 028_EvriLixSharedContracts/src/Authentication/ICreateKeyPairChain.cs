using System.Threading;
using System.Threading.Tasks;
using Melranex.SecureData;

namespace EvriLix.Shared.Contracts.Authentication;

/// <summary>
/// Service that creates key pair in the cloud
/// </summary>
public interface ICreateKeyPairChain
{
    /// <summary>
    /// Create keypair in the cloud
    /// </summary>
    /// <param name="recoveryKey">SecureValue of the remote key</param>
    /// <param name="password">SecureValue of the encoded OS secret</param>
    Task CreateKeyPair(SecureValue recoveryKey, SecureValue password, CancellationToken cancellationToken = default);
}
