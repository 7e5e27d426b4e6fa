using System.Threading;
using System.Threading.Tasks;
using Melranex.SecureData;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// This abstraction allows us to create and store a new keypair into the local storage, to overwrite the existing one using our current password and recovery keys from memory
/// </summary>
public interface ICreateKeyPairChain
{
    /// <summary>
    /// The new keypair overwrites the one already stored locally.
    /// </summary>
    Task CreateKeyPair(SecureValue recoveryKey, SecureValue password, CancellationToken cancellationToken = default);
}
