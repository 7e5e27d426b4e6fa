/*
 * Holds the session's single key pair and moves it between three states: absent, loaded but
 * locked, and unlocked with the decrypted private key held. Loading, creating and updating all end
 * in InitializeKeyPair, which refuses to replace a set pair, so updates clear the pair first.
 * Verifying and unlocking rederive a key with Argon from the pair's stored salt and treat a
 * successful decryption as proof that the secret is right.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Authentication.Contracts.KeyPair;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.Crypto;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using Melranex.SecureData;

namespace EvriLix.Authentication.Services.KeyPair;

internal class UserKeyPairManager : IUserKeyPairManager
{
    private readonly ILogger<UserKeyPairManager> _logger;
    private readonly ISodium _sodium;
    private readonly IUserKeyPairCreateService _userKeyPairCreateService;
    private readonly IUserKeyPairUpdateService _userKeyPairUpdateService;
    private readonly IUserKeyPairLoadService _userKeyPairLoadService;

    /// <summary>
    /// This is null until a pair is loaded or created. Unlocking and updating replace it with a new
    /// instance.
    /// </summary>
    public UserKeyPair? KeyPair { get; private set; }

    public UserKeyPairManager(
        IUserKeyPairCreateService userKeyPairCreateService,
        IUserKeyPairUpdateService userKeyPairUpdateService,
        IUserKeyPairLoadService userKeyPairLoadService,
        ILogger<UserKeyPairManager> logger,
        ISodium sodium
    )
    {
        _userKeyPairUpdateService = userKeyPairUpdateService;
        _userKeyPairLoadService = userKeyPairLoadService;
        _userKeyPairCreateService = userKeyPairCreateService;
        _logger = logger;
        _sodium = sodium;
    }

    public async Task<KeyPairLoadResult> LoadKeyPair()
    {
        // A set pair short-circuits the service call, so reloading requires ClearKeyPair first.
        if (IsKeyPairInitialized())
        {
            _logger.LogInformation("Key pair is already set, skipping handler.");
            return KeyPairLoadResult.GetSuccess(KeyPair);
        }

        KeyPairLoadResult result = await _userKeyPairLoadService.LoadKeyPair();

        // Only a success with an identity is stored. No-identity and unauthorized results are
        // passed through unchanged.
        if (result.IsSuccessWithIdentity)
        {
            InitializeKeyPair(result.AsT0.KeyPair);
        }

        return result;
    }

    [MemberNotNullWhen(true, nameof(KeyPair))]
    public bool IsKeyPairInitialized()
    {
        return KeyPair is not null;
    }

    [MemberNotNullWhen(true, nameof(KeyPair))]
    public bool IsKeyPairUnlocked()
    {
        // This also returns false when no pair is set.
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
        // The secret inside the old instance is cleared before the reference is dropped.
        KeyPair?.ClearSecret();
        KeyPair = null;
    }

    public bool VerifyRecoveryKey(SecureValue recoveryKey)
    {
        if (!IsKeyPairInitialized())
        {
            throw new InvalidOperationException("User key pair is not initialized.");
        }

        using SecureByteArray recoveryKeyByteKey = recoveryKey.GetSecureByteArray(true);
        // The hash is computed outside the try, so Argon errors propagate instead of returning
        // false.
        byte[] decryptedRecoveryKey = _sodium.ArgonHash(recoveryKeyByteKey.Buffer, KeyPair.Salt);

        // Any exception in this block, including a failed decryption, yields false rather than
        // propagating.
        try
        {
            using SecureValue recoveryKeyDecrypted = SecureValue.CreateAndDisposeSource(decryptedRecoveryKey, DataProtectionScope.CurrentUser);
            // Decryption succeeds only with the recovery-derived key. The decrypted result is
            // disposed at once because only success matters.
            byte[] masterKeyEncryptedWithRecoveryKey = KeyPair.EncryptedRecoveryKey;

            using SecureValue _ = _sodium.SecretDecrypt(masterKeyEncryptedWithRecoveryKey, recoveryKeyDecrypted);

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

        using SecureByteArray masterKeyByteKey = masterKey.GetSecureByteArray(true);
        // The password key is derived the same way as at creation: an Argon hash with the pair's
        // salt.
        byte[] masterKeyDecrypted = _sodium.ArgonHash(masterKeyByteKey.Buffer, KeyPair.Salt);

        try
        {
            using SecureValue masterKeyDecryptedSource = SecureValue.CreateAndDisposeSource(masterKeyDecrypted, DataProtectionScope.CurrentUser);
            byte[] encryptedKeyPairPrivateKey = KeyPair.EncryptedPrivateKey;

            using SecureValue _ = _sodium.SecretDecrypt(encryptedKeyPairPrivateKey, masterKeyDecryptedSource);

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
            _logger.LogWarning("Tried to set the key pair but the key pair is already set.");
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

        // Unlocking twice is a no-op, and the pair keeps its existing secret.
        if (IsKeyPairUnlocked())
        {
            _logger.LogWarning("Tried to unlock the key pair but the key pair is already unlocked.");
            return;
        }

        using SecureByteArray secureBytes = password.GetSecureByteArray(true);
        byte[] masterKeyDecrypted = _sodium.ArgonHash(secureBytes.Buffer, KeyPair.Salt);

        using SecureValue masterKey = SecureValue.CreateAndDisposeSource(masterKeyDecrypted, DataProtectionScope.CurrentUser);
        // If this call throws, the pair is left locked and unchanged.
        SecureValue decrypted = _sodium.SecretDecrypt(KeyPair.EncryptedPrivateKey, masterKey);
        try
        {
            // Verify that the decrypted private key matches the stored public key.
            if (!_sodium.DeriveEd25519PublicKey(decrypted).SequenceEqual(KeyPair.PublicKey))
            {
                _logger.LogError("Identity public key does not match the key derived from the private key; aborting unlock.");
                // On a mismatch the pair stays locked, and the finally block disposes the
                // decrypted key.
                throw new IdentityPublicKeyMismatchException();
            }

            // The locked instance is replaced by one wrapping the decrypted key, so from here on
            // that key must outlive this method.
            KeyPair = new UserKeyPair(KeyPair, decrypted);
            decrypted = null; // the key pair owns it now
        }
        finally
        {
            // This disposes the decrypted key only on the failure path, because success set the
            // local to null.
            decrypted?.Dispose();
        }
    }

    public async Task CreateNewKeyPair(SecureValue recoveryKey, SecureValue password)
    {
        // InitializeKeyPair runs only after the service has registered the identity, and it throws
        // if a pair is already set.
        var keyPair = await _userKeyPairCreateService.GenerateKeyPair(recoveryKey, password);
        InitializeKeyPair(keyPair);
    }

    public async Task UpdateMasterKey(SecureValue recoveryKey, SecureValue password)
    {
        if (!IsKeyPairInitialized())
        {
            throw new InvalidOperationException("User key pair is not initialized.");
        }

        // The old pair is cleared only after the service returns, so an exception keeps the
        // existing pair in place.
        var masterKeyPair = await _userKeyPairUpdateService.UpdateMasterKey(recoveryKey, password, KeyPair);

        // The pair must be cleared here because InitializeKeyPair refuses to overwrite a set pair.
        ClearKeyPair();
        InitializeKeyPair(masterKeyPair);
    }

    public async Task UpdateRecoveryKey(SecureValue recoveryKey, SecureValue password)
    {
        if (!IsKeyPairInitialized())
        {
            throw new InvalidOperationException("User key pair is not initialized.");
        }

        // As with the master key, clearing waits until the service returns.
        var updatedRecoveryKey = await _userKeyPairUpdateService.UpdateRecoveryKey(recoveryKey, password, KeyPair);
        ClearKeyPair();
        InitializeKeyPair(updatedRecoveryKey);
    }

    public void LockKeyPair()
    {
        if (!IsKeyPairInitialized())
        {
            _logger.LogWarning("Tried to lock the key pair but the key pair is not initialized.");
            throw new InvalidOperationException("User key pair is not initialized.");
        }

        // Locking a locked pair is a no-op, whereas a missing pair throws.
        if (!IsKeyPairUnlocked())
        {
            _logger.LogWarning("Tried to lock the key pair but the key pair is already locked.");
            return;
        }

        // The pair stays set, so IsKeyPairInitialized remains true and UnlockKeyPair can be called
        // again.
        KeyPair.ClearSecret();
    }
}
