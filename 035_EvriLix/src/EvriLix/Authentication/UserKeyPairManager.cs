/*
 * Keeps the current user's key pair in memory and drives its life cycle: loading it from the
 * backend, creating a new one, unlocking it with the master password, locking it, checking a
 * recovery or master key, and swapping it after either secret changes. KeyPair is the only state.
 * Null means not initialized, and the pair itself decides whether it is unlocked. Setting it is
 * one-shot, so InitializeKeyPair throws while a pair is present, and the update methods clear it
 * first. Verification, unlock, lock and the update methods throw InvalidOperationException until a
 * pair is set.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using Melranex.SecureData;

namespace EvriLix.Authentication;

internal class UserKeyPairManager(
    IUserKeyPairCreateService userKeyPairCreateService,
    IUserKeyPairUpdateService userKeyPairUpdateService,
    IUserKeyPairLoadService userKeyPairLoadService,
    ILogger<UserKeyPairManager> logger,
    ISodium sodium)
    : IUserKeyPairManager, EvriLix.Shared.Contracts.Authentication.IUserKeyPairManager
{
    public UserKeyPair? KeyPair { get; private set; }

    public async Task<KeyPairLoadResult> LoadKeyPair()
    {
        // A cached pair is returned without calling the backend, so repeated calls keep the same
        // instance.
        if (IsKeyPairInitialized())
        {
            logger.LogInformation("Key pair is already set, skipping handler.");
            return KeyPairLoadResult.GetSuccess(KeyPair);
        }

        var keyPairLoadResult = await userKeyPairLoadService.LoadKeyPair();
        // Only a successful load with an identity is stored. No-identity or unauthorized results
        // leave KeyPair null, so a later call asks the backend again.
        if (keyPairLoadResult.IsSuccessWithIdentity)
        {
            InitializeKeyPair(keyPairLoadResult.AsT0.KeyPair);
        }

        return keyPairLoadResult;
    }

    /// <summary>
    /// Lets the compiler treat KeyPair as non-null wherever this returns true, which the methods
    /// below rely on after their checks.
    /// </summary>
    [MemberNotNullWhen(true, nameof(KeyPair))]
    public bool IsKeyPairInitialized()
    {
        return KeyPair != null;
    }

    [MemberNotNullWhen(true, nameof(KeyPair))]
    public bool IsKeyPairUnlocked()
    {
        // An absent pair counts as locked.
        return KeyPair?.IsUnlocked() ?? false;
    }

    public void EnsureKeyPairUnlocked()
    {
        if (!IsKeyPairUnlocked())
        {
            throw new UserKeyPairLockedException();
        }
    }

    public void ClearKeyPair()
    {
        // With no pair set, this does nothing.
        KeyPair?.ClearSecret();
        KeyPair = null;
    }

    public bool VerifyRecoveryKey(SecureValue recoveryKey)
    {
        if (!IsKeyPairInitialized())
        {
            throw new InvalidOperationException("User key pair is not initialized.");
        }

        using var recoveryKeySecureBytes = recoveryKey.GetSecureByteArray();
        // The hash is computed outside the try, so errors from hashing reach the caller. Only
        // failures from here on become false.
        byte[] recoveryKeyHashedBytes = sodium.ArgonHash(recoveryKeySecureBytes.Buffer, KeyPair.Salt);

        try
        {
            using var recoveryKeySecureSource = SecureValue.CreateAndDisposeSource(
                recoveryKeyHashedBytes,
                DataProtectionScope.CurrentUser);

            byte[] encryptedRecoveryKeyDecrypted = KeyPair.EncryptedRecoveryKey;
            // Only whether decryption succeeds matters. The decrypted value is disposed at once,
            // and any exception is reported as false.
            using var notUsed = sodium.SecretDecrypt(encryptedRecoveryKeyDecrypted, recoveryKeySecureSource);

            return true;
        }
        catch
        {
            return false;
        }
    }

    public bool VerifyMasterKey(SecureValue masterKey)
    {
        if (!IsKeyPairInitialized())
        {
            throw new InvalidOperationException("User key pair is not initialized.");
        }

        using var masterKeySecureBytes = masterKey.GetSecureByteArray();
        byte[] masterKeyHashedBytes = sodium.ArgonHash(masterKeySecureBytes.Buffer, KeyPair.Salt);

        try
        {
            using var masterKeySecureSource = SecureValue.CreateAndDisposeSource(
                masterKeyHashedBytes,
                DataProtectionScope.CurrentUser);

            // This is the same check as for the recovery key, but against the master-password copy
            // of the private key.
            using var _ = sodium.SecretDecrypt(KeyPair.EncryptedPrivateKey, masterKeySecureSource);

            return true;
        }
        catch
        {
            return false;
        }
    }

    public void InitializeKeyPair(UserKeyPair keyPair)
    {
        if (IsKeyPairInitialized())
        {
            logger.LogWarning("Tried to set the key pair but the key pair is already set.");
            throw new InvalidOperationException("The key pair is already set.");
        }

        KeyPair = keyPair;
    }

    public void UnlockKeyPair(SecureValue password)
    {
        if (!IsKeyPairInitialized())
        {
            throw new InvalidOperationException("User key pair is not initialized.");
        }

        // Unlocking twice is a no-op with a warning rather than an error.
        if (IsKeyPairUnlocked())
        {
            logger.LogWarning("Tried to unlock the key pair but the key pair is already unlocked.");
            return;
        }

        using var secureBytes = password.GetSecureByteArray();
        byte[] hashed = sodium.ArgonHash(secureBytes.Buffer, KeyPair.Salt);
        using var hashedSecureValue = SecureValue.CreateAndDisposeSource(hashed, DataProtectionScope.CurrentUser);

        // This decrypt sits before the try, so anything it throws reaches the caller with KeyPair
        // unchanged.
        var privateKey = sodium.SecretDecrypt(KeyPair.EncryptedPrivateKey, hashedSecureValue);

        try
        {
            // Guard against tampering: recipients blindly trust DeriveEd25519PublicKey(decrypted
            // privateKey) as the sender's identity, so we must reject any KeyPair.EncryptedPrivateKey
            // that was swapped to a value unrelated to KeyPair.PublicKey.
            if (!sodium.DeriveEd25519PublicKey(privateKey).AsSpan().SequenceEqual(KeyPair.PublicKey))
            {
                logger.LogError("Identity public key does not match the key derived from the private key; aborting unlock.");
                throw new IdentityPublicKeyMismatchException();
            }

            KeyPair = new UserKeyPair(KeyPair, privateKey);
            // Ownership of the decrypted key has moved into the new pair, and nulling it keeps the
            // finally block from disposing it. On a mismatch it is still disposed.
            privateKey = null;
        }
        finally
        {
            privateKey?.Dispose();
        }
    }

    public async Task CreateNewKeyPair(SecureValue recoveryKey, SecureValue password)
    {
        var keyPair = await userKeyPairCreateService.GenerateKeyPair(recoveryKey, password);
        // This throws if a pair is already set, since InitializeKeyPair is one-shot.
        InitializeKeyPair(keyPair);
    }

    public async Task UpdateMasterKey(SecureValue recoveryKey, SecureValue password)
    {
        if (!IsKeyPairInitialized())
        {
            throw new InvalidOperationException("User key pair is not initialized.");
        }

        var keyPair = await userKeyPairUpdateService.UpdateMasterKey(recoveryKey, password, KeyPair);

        // The old pair must be cleared first, because InitializeKeyPair refuses to overwrite a
        // pair that is set.
        ClearKeyPair();
        InitializeKeyPair(keyPair);
    }

    public async Task UpdateRecoveryKey(SecureValue recoveryKey, SecureValue password)
    {
        if (!IsKeyPairInitialized())
        {
            throw new InvalidOperationException("User key pair is not initialized.");
        }

        var keyPair = await userKeyPairUpdateService.UpdateRecoveryKey(recoveryKey, password, KeyPair);

        ClearKeyPair();
        InitializeKeyPair(keyPair);
    }

    public void LockKeyPair()
    {
        if (!IsKeyPairInitialized())
        {
            logger.LogWarning("Tried to lock the key pair but the key pair is not initialized.");
            throw new InvalidOperationException("User key pair is not initialized.");
        }

        // Locking is strict about initialization but tolerant of a pair that is already locked,
        // which only logs.
        if (!IsKeyPairUnlocked())
        {
            logger.LogWarning("Tried to lock the key pair but the key pair is already locked.");
            return;
        }

        KeyPair.ClearSecret();
    }
}
