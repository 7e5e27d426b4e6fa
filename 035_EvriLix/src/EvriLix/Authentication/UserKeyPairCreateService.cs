/*
 * Creates and registers a new identity key pair for the current user. It generates a key pair and
 * derives two Argon hashes with the user's salt, one from the master password and one from the
 * recovery key. It encrypts the private key under each hash, signs both ciphertexts with the new
 * private key, and posts the result as the user's vault identity. The returned pair also carries
 * the plaintext private key. Without a current user it throws before generating anything.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using Melranex.SecureData;
using System.Security.Cryptography;
using System.Text;

namespace EvriLix.Authentication;

internal class UserKeyPairCreateService(
    ICurrentUserProvider currentUserProvider,
    ISodium sodium,
    IKeyPairApiService keyPairApiService)
    : IUserKeyPairCreateService
{
    public async Task<UserKeyPair> GenerateKeyPair(SecureValue recoveryKey, SecureValue masterPassword)
    {
        if (currentUserProvider.User == null)
        {
            throw new UserIsNotSetException();
        }

        var keyPair = sodium.GenerateKeyPair();
        var privateSecureValue = keyPair.PrivateKey;
        using var privateSecureBytes = privateSecureValue.GetSecureByteArray();
        byte[] publicKey = keyPair.PublicKey;

        // This salt is stored in the key pair below, so later unlocks and verifications can derive
        // the same hashes again.
        var salt = currentUserProvider.User.Salt;
        var uuid = currentUserProvider.User.Uuid;

        using var passwordSecureBytes = masterPassword.GetSecureByteArray();
        byte[] masterPasswordHashedBytes = sodium.ArgonHash(passwordSecureBytes.Buffer, salt);
        using var masterPasswordSecureSource = SecureValue.CreateAndDisposeSource(
            masterPasswordHashedBytes,
            DataProtectionScope.CurrentUser);

        using var recoveryKeySecureBytes = recoveryKey.GetSecureByteArray();
        byte[] recoveryKeyHashedBytes = sodium.ArgonHash(recoveryKeySecureBytes.Buffer, salt);
        using var recoveryKeySecureSource = SecureValue.CreateAndDisposeSource(
            recoveryKeyHashedBytes,
            DataProtectionScope.CurrentUser);

        // The same private key is encrypted twice, once per secret, so either the master password
        // or the recovery key can decrypt it later.
        var privateKeyEncryptedValues = sodium.SecretEncrypt(privateSecureBytes.Buffer, masterPasswordSecureSource);
        var recoveryKeyEncryptedValues = sodium.SecretEncrypt(privateSecureBytes.Buffer, recoveryKeySecureSource);

        // The stored layout is ciphertext followed by nonce, and whatever decrypts these blobs has
        // to split them in that order.
        byte[] encryptedPrivateKey = privateKeyEncryptedValues.ciphertext.Concat(privateKeyEncryptedValues.nonce).ToArray();
        byte[] encryptedRecoveryKey = recoveryKeyEncryptedValues.ciphertext.Concat(recoveryKeyEncryptedValues.nonce).ToArray();

        var createUserKeyPair = new UserKeyPair(
            Guid.NewGuid(),
            publicKey,
            encryptedPrivateKey,
            encryptedRecoveryKey,
            salt,
            "XChaCha20-Poly1305-IETF",
            DateTime.UtcNow,
            "1.2.0");

        // The identity takes the user's Uuid as its id, while the key inside it got a new Guid
        // above.
        var createIdentityRequest = new VaultIdentityRequest()
        {
            Id = uuid,
            Keys = [GetIdentityKey(createUserKeyPair, privateSecureValue, salt)],
            HasPendingShares = false
        };

#pragma warning disable MA0042 // Do not use blocking calls in an async method
        // The server's reply is discarded, and the returned pair is built from local values.
        _ = await keyPairApiService.CreateUserIdentity(createIdentityRequest);
#pragma warning restore MA0042 // Do not use blocking calls in an async method

        return new UserKeyPair(createUserKeyPair, privateSecureValue);
    }

    private IdentityKey GetIdentityKey(UserKeyPair userKeyPair, SecureValue privateKey, byte[] salt)
    {
        // Signatures cover the UTF-8 bytes of each blob's Base64 text rather than the raw bytes,
        // so a verifier must rebuild that same string.
        return new IdentityKey()
        {
            Id = userKeyPair.Id,
            PublicKey = userKeyPair.PublicKey,
            EncryptedPrivateKey = userKeyPair.EncryptedPrivateKey,
            EncryptedRecoveryKey = userKeyPair.EncryptedRecoveryKey,
            PrivateSignature = sodium.SignData(Encoding.UTF8.GetBytes(userKeyPair.EncryptedPrivateKey.ToBase64()), privateKey),
            RecoverySignature = sodium.SignData(Encoding.UTF8.GetBytes(userKeyPair.EncryptedRecoveryKey.ToBase64()), privateKey),
            Salt = salt,
            DekInfo = userKeyPair.DataEncryptionKeyInfo,
            Version = userKeyPair.Version,
        };
    }
}
