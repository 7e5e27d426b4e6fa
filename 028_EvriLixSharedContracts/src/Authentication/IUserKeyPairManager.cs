/*
 * Declares how the user's key pair is held: loading it, creating it, locking and unlocking it with
 * a password, checking and replacing its recovery and master keys, and clearing it. Secrets are
 * passed as SecureValue, not string.
 */
using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared.Data;
using Melranex.SecureData;

namespace EvriLix.Shared.Contracts.Authentication;

public interface IUserKeyPairManager
{
    public UserKeyPair? KeyPair { get; }

    Task<KeyPairLoadResult> LoadKeyPair();

    [MemberNotNullWhen(true, nameof(KeyPair))]
    bool IsKeyPairInitialized();

    [MemberNotNullWhen(true, nameof(KeyPair))]
    bool IsKeyPairUnlocked();

    /// <summary>
    /// When this returns normally, the compiler treats KeyPair as non-null, so an implementation
    /// that cannot unlock has to throw.
    /// </summary>
    [MemberNotNull(nameof(KeyPair))]
    void EnsureKeyPairUnlocked();

    void InitializeKeyPair(UserKeyPair keyPair);

    void LockKeyPair();

    void UnlockKeyPair(SecureValue password);

    Task CreateNewKeyPair(SecureValue recoveryKey, SecureValue password);

    bool VerifyRecoveryKey(SecureValue recoveryKey);

    bool VerifyMasterKey(SecureValue masterKey);

    Task UpdateMasterKey(SecureValue recoveryKey, SecureValue password);

    Task UpdateRecoveryKey(SecureValue recoveryKey, SecureValue password);

    void ClearKeyPair();
}
