/*
 * Re-encrypts the user's private key under a new master key or a new recovery key and publishes
 * the change. Both secrets are stretched with Argon using the keypair's salt. The blob under the
 * key being kept is decrypted, and the private key is re-encrypted under the new key. A new
 * keypair record keeps the other blob and replaces only the re-encrypted one. The record is signed
 * and sent as an identity update, then returned together with the decrypted private key.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using Melranex.SecureData;
using System.Text;

namespace EvriLix.Authentication;

internal class UserKeyPairUpdateService : IUserKeyPairUpdateService
{
    private readonly ICurrentUserProvider _currentUserProvider;
    private readonly ISodium _sodium;
    private readonly IKeyPairApiService _keyPairApiService;
    private readonly IServerTimeService _serverTimeService;

    public UserKeyPairUpdateService(
        ICurrentUserProvider currentUserProvider,
        ISodium sodium,
        IKeyPairApiService keyPairApiService,
        IServerTimeService serverTimeService)
    {
        _keyPairApiService = keyPairApiService;
        _sodium = sodium;
        _currentUserProvider = currentUserProvider;
        _serverTimeService = serverTimeService;
    }

    /// <summary>
    /// The current recovery key unlocks the private key, and the new master key re-encrypts it.
    /// </summary>
    public async Task<UserKeyPair> UpdateMasterKey(SecureValue recoveryKey, SecureValue newMasterKey, UserKeyPair keyPair) 
        => await UpdateKeyPair(recoveryKey, newMasterKey, keyPair, KeyPairUpdateType.NewMasterKey);

    /// <summary>
    /// The current master key unlocks the private key, and the new recovery key re-encrypts it.
    /// </summary>
    public async Task<UserKeyPair> UpdateRecoveryKey(SecureValue newRecoveryKey, SecureValue masterKey, UserKeyPair keyPair)
        => await UpdateKeyPair(newRecoveryKey, masterKey, keyPair, KeyPairUpdateType.NewRecoveryKey);

    private async Task<UserKeyPair> UpdateKeyPair(SecureValue recoveryKey, SecureValue masterKey, UserKeyPair keyPair, KeyPairUpdateType updateType)
    {
        // Checked before any hashing, because the user's Uuid is needed for the update request.
        if (_currentUserProvider.User == null)
        {
            throw new UserIsNotSetException();
        }
        
        using SecureByteArray authKey = masterKey.GetSecureByteArray();
        using SecureByteArray recoveryCode = recoveryKey.GetSecureByteArray();
        using SecureValue argonedMasterKey = SecureValue.CreateAndDisposeSource(_sodium.ArgonHash(authKey.Buffer, keyPair.Salt));
        using SecureValue argonedRecoveryKey = SecureValue.CreateAndDisposeSource(_sodium.ArgonHash(recoveryCode.Buffer, keyPair.Salt));

        // The blob under the key that stays is decrypted: the recovery blob when the master key
        // changes, the private-key blob when the recovery key changes. The result is not disposed
        // here because it goes into the returned keypair.
        SecureValue decryptedPrivateKey = (updateType == KeyPairUpdateType.NewMasterKey) ?
            _sodium.SecretDecrypt(keyPair.EncryptedRecoveryKey, argonedRecoveryKey) :
            _sodium.SecretDecrypt(keyPair.EncryptedPrivateKey, argonedMasterKey);

        using SecureByteArray secureArray = decryptedPrivateKey.GetSecureByteArray();

        // The same private key bytes are encrypted under the Argon output of the replaced key,
        // producing a new ciphertext and nonce.
        var newEncryptedPrivateKey = (updateType != KeyPairUpdateType.NewMasterKey) ? _sodium.SecretEncrypt(secureArray.Buffer, argonedRecoveryKey) : _sodium.SecretEncrypt(secureArray.Buffer, argonedMasterKey);
        
        // The stored blob is ciphertext followed by nonce, as UserKeyPairCreateService stores it, so
        // readers split off the nonce by its fixed length from the end before decrypting.
        var keyPairBytes  = newEncryptedPrivateKey.ciphertext.Concat(newEncryptedPrivateKey.nonce).ToArray();
        // One server time is used for the record timestamp, the action signature and the API call,
        // so all three match.
        var serverTime = _serverTimeService.GetServerTime();
        // Id, public key, salt and the untouched blob are copied over; only the blob for the
        // changed key is replaced.
        var keyPairRecord = (updateType == KeyPairUpdateType.NewMasterKey)
            ? new UserKeyPair(keyPair.Id, keyPair.PublicKey, keyPairBytes, keyPair.EncryptedRecoveryKey, keyPair.Salt, "XChaCha20-Poly1305-IETF", serverTime, "1.2.0")
            : new UserKeyPair(keyPair.Id, keyPair.PublicKey, keyPair.EncryptedPrivateKey, keyPairBytes, keyPair.Salt, "XChaCha20-Poly1305-IETF", serverTime, "1.2.0");
        var identityUpdateRequest = new VaultIdentityUpdateRequest
        {
            Id = _currentUserProvider.User.Uuid,
            Keys = [GetIdentityKeyUpdate(keyPairRecord, decryptedPrivateKey, serverTime)]
        };

        // If this call throws, no new keypair is returned, so the caller keeps working with the
        // old one.
        await _keyPairApiService.UpdateUserIdentity(identityUpdateRequest, serverTime);
        
        return new UserKeyPair(keyPairRecord, decryptedPrivateKey);
    }

    private IdentityKeyUpdate GetIdentityKeyUpdate(UserKeyPair userKeyPair, SecureValue privateKey, DateTimeOffset dateOffset)
    {
        // Each blob is signed over the UTF-8 bytes of its base64 text. The action signature ties
        // the "identity-update" action to the server time and key id.
        return new IdentityKeyUpdate
        {
            Id = userKeyPair.Id,
            EncryptedPrivateKey = userKeyPair.EncryptedPrivateKey,
            EncryptedRecoveryKey = userKeyPair.EncryptedRecoveryKey,
            PrivateSignature = _sodium.SignData(Encoding.UTF8.GetBytes(userKeyPair.EncryptedPrivateKey.ToBase64()), privateKey),
            RecoverySignature = _sodium.SignData(Encoding.UTF8.GetBytes(userKeyPair.EncryptedRecoveryKey.ToBase64()), privateKey),
            ActionSignature = _sodium.GetActionSignature(privateKey, "identity-update", dateOffset, userKeyPair.Id)
        };
    }
}
