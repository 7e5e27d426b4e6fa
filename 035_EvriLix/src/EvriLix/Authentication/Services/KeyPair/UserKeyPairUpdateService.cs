/*
 * Re-encrypts a user's private key under a new master key or a new recovery key. Both secrets are
 * Argon-hashed with the key pair's existing salt. The key that stays the same decrypts the private
 * key, and the new one encrypts it again. The result is signed with the private key, sent to the
 * server as an identity update stamped with server time, and returned as a new UserKeyPair holding
 * the decrypted private key.
 */
using EvriLix.Authentication.Contracts.KeyPair;
using EvriLix.Authentication.Models.Identity;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Crypto;
using EvriLix.Shared.Contracts.Users;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Core.Extensions.SecureData;
using EvriLix.Shared.Data;
using Melranex.SecureData;

namespace EvriLix.Authentication.Services.KeyPair;

internal class UserKeyPairUpdateService(
    ICurrentUserProvider currentUserProvider,
    ISodium sodium,
    IKeyPairApiService keyPairApiService,
    IServerTimeService serverTimeService
    ) : IUserKeyPairUpdateService
{
    private readonly IKeyPairApiService _keyPairApiService = keyPairApiService;
    private readonly ISodium _sodium = sodium;
    private readonly ICurrentUserProvider _currentUserProvider = currentUserProvider;
    private readonly IServerTimeService _serverTimeService = serverTimeService;

    /// <summary>
    /// recoveryKey is the current recovery key used to decrypt, and newMasterKey becomes the key
    /// that encrypts EncryptedPrivateKey.
    /// </summary>
    public async Task<UserKeyPair> UpdateMasterKey(SecureValue recoveryKey, SecureValue newMasterKey, UserKeyPair keyPair)
    {
        return await UpdateKeyPair(recoveryKey, newMasterKey, keyPair, KeyPairUpdateType.NewMasterKey);
    }

    /// <summary>
    /// masterKey is the current master key used to decrypt EncryptedPrivateKey, and newRecoveryKey
    /// becomes the key that encrypts EncryptedRecoveryKey.
    /// </summary>
    public async Task<UserKeyPair> UpdateRecoveryKey(SecureValue newRecoveryKey, SecureValue masterKey, UserKeyPair keyPair)
    {
        return await UpdateKeyPair(newRecoveryKey, masterKey, keyPair, KeyPairUpdateType.NewRecoveryKey);
    }

    private async Task<UserKeyPair> UpdateKeyPair(SecureValue recoveryKey, SecureValue masterKey, UserKeyPair keyPair, KeyPairUpdateType updateType)
    {
        // Checked before any hashing, so a missing user throws UserIsNotSetException with no work
        // done and no request sent.
        if (_currentUserProvider.User is null)
        {
            throw new UserIsNotSetException();
        }

        // The salt is reused, so both keys hash under the same salt the stored key pair already
        // carries.
        var salt = keyPair.Salt;

        var uuid = _currentUserProvider.User.Uuid;

        using var passwordSecure = masterKey.GetSecureByteArray();
        using var recoverySecure = recoveryKey.GetSecureByteArray();

        var hashedMasterKey = _sodium.ArgonHash(passwordSecure.Buffer, salt);
        using var hashedMasterKeySecure = SecureValue.CreateAndDisposeSource(hashedMasterKey);

        var hashedRecoveryKey = _sodium.ArgonHash(recoverySecure.Buffer, salt);
        using var hashedRecoveryKeySecure = SecureValue.CreateAndDisposeSource(hashedRecoveryKey);

        // For a new master key, the private key comes from EncryptedRecoveryKey with the hashed
        // recovery key; for a new recovery key, it comes from EncryptedPrivateKey with the hashed
        // master key.
        var decryptedPrivateKey = updateType == KeyPairUpdateType.NewMasterKey
            ? _sodium.SecretDecrypt(keyPair.EncryptedRecoveryKey, hashedRecoveryKeySecure)
            : _sodium.SecretDecrypt(keyPair.EncryptedPrivateKey, hashedMasterKeySecure);

        using var decryptedPrivateKeySecure = decryptedPrivateKey.GetSecureByteArray();

        var unencryptedPrivateKey = decryptedPrivateKeySecure.Buffer;

        var encryptionKeySecure = updateType == KeyPairUpdateType.NewMasterKey
             ? hashedMasterKeySecure
             : hashedRecoveryKeySecure;
        var encryptedPrivateKeys = _sodium.SecretEncrypt(unencryptedPrivateKey, encryptionKeySecure);

        // The two parts from SecretEncrypt are stored as one array, Item1 followed by Item2.
        byte[] encryptedKeyPair = [.. encryptedPrivateKeys.Item1, .. encryptedPrivateKeys.Item2];
        var serverTime = _serverTimeService.GetServerTime();
        // Only the field for the changed key is replaced; Id, PublicKey, salt and the other
        // encrypted field are carried over from the input.
        var request = new UserKeyPair(
            keyPair.Id,
            keyPair.PublicKey,
            updateType == KeyPairUpdateType.NewMasterKey ? encryptedKeyPair : keyPair.EncryptedPrivateKey,
            updateType == KeyPairUpdateType.NewMasterKey ? keyPair.EncryptedRecoveryKey : encryptedKeyPair,
            salt,
            "XChaCha20-Poly1305-IETF",
            serverTime,
            "1.2.0");
        var identityRequest = new VaultIdentityUpdateRequest()
        {
            Id = uuid,
            Keys =
            [
                GetIdentityKeyUpdate(request, decryptedPrivateKey, serverTime)
            ]
        };
        await _keyPairApiService.UpdateUserIdentity(identityRequest, serverTime);

        return new UserKeyPair(request, decryptedPrivateKey);
    }

    private IdentityKeyUpdate GetIdentityKeyUpdate(UserKeyPair userKeyPair, SecureValue privateKey, DateTimeOffset dateOffset)
    {
        // Both encrypted fields are signed as Base64 text with the decrypted private key. The
        // action signature covers the "identity-update" action, the same server time passed to
        // UpdateUserIdentity, and the key pair Id.
        var identityKeyUpdate = new IdentityKeyUpdate()
        {
            Id = userKeyPair.Id,
            EncryptedPrivateKey = userKeyPair.EncryptedPrivateKey,
            EncryptedRecoveryKey = userKeyPair.EncryptedRecoveryKey,
            PrivateSignature = _sodium.SignData(userKeyPair.EncryptedPrivateKey.ToBase64(), privateKey),
            RecoverySignature = _sodium.SignData(userKeyPair.EncryptedRecoveryKey.ToBase64(), privateKey),
            ActionSignature = _sodium.GetActionSignature(privateKey, "identity-update", dateOffset, userKeyPair.Id)
        };

        return identityKeyUpdate;
    }
}
