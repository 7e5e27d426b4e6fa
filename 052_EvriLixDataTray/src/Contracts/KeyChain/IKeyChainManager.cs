/*
 * Declares the holder of the current UserKeyChain. It exposes a read-only KeyChain property and
 * checks for the key chain and its secret. Its calls replace, clear, salt or update parts of the
 * key chain.
 */
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Data.Tray.Models;

namespace EvriLix.Data.Tray.Contracts.KeyChain;

public interface IKeyChainManager
{
    UserKeyChain KeyChain { get; }

    bool IsKeyChainSet();

    bool IsKeyChainSecretSet();

    void SetKeyChain(UserKeyChain keyChain);
    
    void UpdateKeyChainPrivateKey(EncryptedData recoveryKey);
    
    void UpdateKeyChainRecoveryKey(EncryptedData recoveryKey);

    void ClearKeyChain();

    void ClearKeyChainSecret();

    void SetSalt(byte[] salt);
}
