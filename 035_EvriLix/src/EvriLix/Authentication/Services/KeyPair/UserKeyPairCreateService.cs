/*
 * Creates a user's first identity key pair. It generates the pair, derives two keys from the
 * master password and the recovery key using the current user's salt, and encrypts the private key
 * under each. It then signs both ciphertexts, registers the identity through the key-pair API, and
 * returns a pair holding the decrypted private key. A current user must be set, because the salt
 * and identity id come from it.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using EvriLix.Authentication.Contracts.KeyPair;
using EvriLix.Authentication.Models.Identity;
using EvriLix.Shared.Contracts.Crypto;
using EvriLix.Shared.Contracts.Users;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Data;
using Melranex.SecureData;

namespace EvriLix.Authentication.Services.KeyPair;

internal class UserKeyPairCreateService(ICurrentUserProvider currentUserProvider, ISodium sodium, IKeyPairApiService keyPairApiService) : IUserKeyPairCreateService
{
    private const string DEFAULT_CIPHER = "XChaCha20-Poly1305-IETF";
    private const string CURRENT_VERSION = "1.2.0";

    private readonly ICurrentUserProvider _currentUserProvider = currentUserProvider;
    private readonly ISodium _sodium = sodium;
    private readonly IKeyPairApiService _keyPairApiService = keyPairApiService;

    public async Task<UserKeyPair> GenerateKeyPair(SecureValue recoveryKey, SecureValue masterPassword)
    {
        // The salt and identity id are read from the current user below, so generation fails
        // before any key material is produced when no user is set.
        if (_currentUserProvider.User is null)
        {
            throw new UserIsNotSetException();
        }

        SecureKeyPair keyPair = _sodium.GenerateKeyPair();
        SecureValue secureKeyPairPrivateKey = keyPair.PrivateKey;
        using SecureByteArray secureKeyPair = secureKeyPairPrivateKey.GetSecureByteArray(true);

        byte[] publicKey = keyPair.PublicKey;
        byte[] userSalt = _currentUserProvider.User.Salt;
        Guid identityId = _currentUserProvider.User.Uuid;

        using SecureByteArray secureMasterPassword = masterPassword.GetSecureByteArray(true);
        // The master-password key is an Argon hash of the password bytes with the user's salt. The
        // same salt is stored in the pair, which lets UserKeyPairManager rederive this key later.
        byte[] masterKeyDecrypted = _sodium.ArgonHash(secureMasterPassword.Buffer, userSalt);

        using SecureValue secureMasterKey = SecureValue.CreateAndDisposeSource(masterKeyDecrypted, DataProtectionScope.CurrentUser);

        using SecureByteArray secureRecoveryKey = recoveryKey.GetSecureByteArray(true);
        byte[] recoveryKeyDecrypted = _sodium.ArgonHash(secureRecoveryKey.Buffer, userSalt);
        using SecureValue secureRecoveryKeyDecrypted = SecureValue.CreateAndDisposeSource(recoveryKeyDecrypted, DataProtectionScope.CurrentUser);

        (byte[] encryptedMasterKey, byte[] masterKeyNonce) = _sodium.SecretEncrypt(secureKeyPair.Buffer, secureMasterKey);
        (byte[] encryptedRecoveryKey, byte[] recoveryKeyNonce) = _sodium.SecretEncrypt(secureKeyPair.Buffer, secureRecoveryKeyDecrypted);

        // Each stored copy is the ciphertext followed by its nonce in one array.
        // UserKeyPairManager later passes this combined form to SecretDecrypt.
        byte[] encryptedKeyPairPrivateKeyWithMasterNonce = encryptedMasterKey.Concat(masterKeyNonce).ToArray();
        byte[] encryptedKeyPairPrivateKeyWithRecoveryNonce = encryptedRecoveryKey.Concat(recoveryKeyNonce).ToArray();

        // The cipher name and version constants are stored with the pair, and the creation time is
        // recorded in UTC.
        UserKeyPair secretKeyPair = new(Guid.NewGuid(), publicKey, encryptedKeyPairPrivateKeyWithMasterNonce, encryptedKeyPairPrivateKeyWithRecoveryNonce, userSalt, DEFAULT_CIPHER, DateTime.UtcNow, CURRENT_VERSION);
        // The registered identity carries exactly one key, which is the shape the load service
        // treats as uncorrupted.
        var createIdentity = new VaultIdentityRequest { Id = identityId, Keys = [GetIdentityKey(secretKeyPair, secureKeyPairPrivateKey, userSalt)], HasPendingShares = false };
        // Registration happens before the result is returned, so if the API call throws, no pair
        // reaches the caller.
        await _keyPairApiService.CreateUserIdentity(createIdentity);

        // The returned pair holds the decrypted private key, so the caller receives it already
        // unlocked.
        return new UserKeyPair(secretKeyPair, secureKeyPairPrivateKey);
    }

    /// <summary>
    /// Each signature covers the Base64 text of its ciphertext, not the raw bytes, and is made with
    /// the decrypted private key.
    /// </summary>
    private IdentityKey GetIdentityKey(UserKeyPair userKeyPair, SecureValue privateKey, byte[] salt) => new()
    {
        Id = userKeyPair.Id,
        PublicKey = userKeyPair.PublicKey,
        EncryptedPrivateKey = userKeyPair.EncryptedPrivateKey,
        EncryptedRecoveryKey = userKeyPair.EncryptedRecoveryKey,
        PrivateSignature = _sodium.SignData(userKeyPair.EncryptedPrivateKey.ToBase64(), privateKey),
        RecoverySignature = _sodium.SignData(userKeyPair.EncryptedRecoveryKey.ToBase64(), privateKey),
        Salt = salt,
        DekInfo = userKeyPair.DataEncryptionKeyInfo,
        Version = userKeyPair.Version
    };
}
