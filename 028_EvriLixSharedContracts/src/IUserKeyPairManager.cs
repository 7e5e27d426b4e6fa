/*
 * Manages the user's key pair through load, create, lock, unlock, verify, update and clear
 * operations, exposing it through the nullable KeyPair property.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using EvriLix.Shared.Data;
using Melranex.SecureData;

namespace EvriLix.Shared.Contracts;

public interface IUserKeyPairManager
{
    UserKeyPair? KeyPair { get; }

    Task<KeyPairLoadResult> LoadKeyPair();

    /// <summary>
    /// When this returns true, the compiler treats KeyPair as non-null, so callers may use it
    /// without a null check.
    /// </summary>
    [MemberNotNullWhen(true, nameof(KeyPair))]
    bool IsKeyPairInitialized();

    [MemberNotNullWhen(true, nameof(KeyPair))]
    bool IsKeyPairUnlocked();

    /// <summary>
    /// After a normal return, the compiler likewise treats KeyPair as non-null.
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
