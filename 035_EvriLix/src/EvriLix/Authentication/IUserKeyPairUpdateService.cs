using EvriLix.Shared.Data;
using Melranex.SecureData;
using System.Threading.Tasks;

namespace EvriLix.Authentication;

internal interface IUserKeyPairUpdateService
{
    /// <summary>
    /// Updates the vault key pair encrypted private key with a new user master key.
    /// </summary>
    /// <param name="recoveryKey">The users recovery data.</param>
    /// <param name="newMasterKey">
    /// An encrypted private key is already created, change it from: <paramref name="recoveryKey"/> to <paramref name="newMasterKey"/>.
    /// </param>
    /// <param name="keyPair">Still decrypted key pair, used to create a new encrypted private key.</param>
    /// <returns>The updated key pair.</returns>
    Task<UserKeyPair> UpdateMasterKey(SecureValue recoveryKey, SecureValue newMasterKey, UserKeyPair keyPair);

    /// <summary>
    /// Updates the vault key pair encrypted private key with a new recovery key.
    /// </summary>
    /// <param name="newRecoveryKey">A new recovery key that can be saved by the user.</param>
    /// <param name="masterKey">The users master key.</param>
    /// <param name="keyPair">Still decrypted key pair, used to create a new encrypted private key.</param>
    /// <returns>The updated key pair.</returns>
    Task<UserKeyPair> UpdateRecoveryKey(SecureValue newRecoveryKey, SecureValue masterKey, UserKeyPair keyPair);
}
