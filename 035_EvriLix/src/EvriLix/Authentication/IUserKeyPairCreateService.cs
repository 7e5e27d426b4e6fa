using EvriLix.Shared.Data;
using Melranex.SecureData;
using System.Threading.Tasks;

namespace EvriLix.Authentication;

internal interface IUserKeyPairCreateService
{
    /// <summary>
    /// Create a new key pair for the user, also generates a recovery key.
    /// </summary>
    /// <param name="recoveryKey">Recovery key copy is also generated.</param>
    /// <param name="masterPassword">Decrypted base user master key. It is used to encrypt the private encryption key.</param>
    /// <returns>The encrypted key pair.</returns>
    Task<UserKeyPair> GenerateKeyPair(SecureValue recoveryKey, SecureValue masterPassword);
}
