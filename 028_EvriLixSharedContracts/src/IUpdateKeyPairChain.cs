/*
 * Updates the key pair from a recovery key and a password, both SecureValue, with optional
 * cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using Melranex.SecureData;

namespace EvriLix.Shared.Contracts;

public interface IUpdateKeyPairChain
{
    Task UpdateKeyPair(SecureValue recoveryKey, SecureValue password, CancellationToken cancellationToken = default);
}
