using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.Crypto;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Data;
using EvriLix.VaultManager.Contracts;
using EvriLix.VaultManager.Enums;
using EvriLix.VaultManager.Models.Create;

namespace EvriLix.VaultManager.Services;

[SuppressMessage("Roslynator", "RCS1102", Justification = "Lib compatibility")]
internal class ItemCreateService : IItemCreateService
{
    private readonly ISodium _sodium;
    private readonly IUserKeyPairManager _keyPairManager;
    private readonly IItemRequestHelper _requestHelper;

    public ItemCreateService(
        ISodium sodium,
        IItemRequestHelper requestHelper,
        IUserKeyPairManager keyPairManager
    )
    {
        _requestHelper = requestHelper;
        _sodium = sodium;
        _keyPairManager = keyPairManager;
    }

    /// <summary>
    /// Returns a ItemCreateRequest with the item key encrypted for the current app user.
    /// </summary>
    /// <param name="itemKeyPair">Secure key pair for the item. The public key is needed to encrypt the content.</param>
    /// <param name="folderId">Locker folder ID</param>
    public ItemCreateRequest CreateVaultItem(
        Guid itemId,
        object content,
        ItemType itemType,
        Guid? folderId,
        SecureKeyPair itemKeyPair,
        SecureKeyPair secretKeyPair
    )
    {
        // Both the user public key and secret are used below to seal the item private keys and
        // sign, so a missing or locked key pair must stop creation before any key is generated.
        if (!_keyPairManager.IsKeyPairInitialized() || !_keyPairManager.KeyPair.IsUnlocked())
        {
            throw new InvalidOperationException(
                "User key pair was locked when attempted item decryption."
            );
        }

        var keyPair = _keyPairManager.KeyPair;

        // Structural and identifying properties of items are signed using the item-, or recipient user key.
        // This helps us to ensure that items are valid in multi-recipient environments, and prevents
        // outsiders from modifying items without the user noticing.

        // Sign the encrypted content with the item private secret key
        // Sign the encrypted content with the recipient user secret
        using var itemKeyEncryptionKey = _sodium.GenerateKey();
        // The value key leaves secure memory only as this buffer, which is sealed to the item
        // public key so anyone holding the item private key can open the value.
        using var keyBytes = itemKeyEncryptionKey.GetSecureByteArray();
        var valueSerialized = _requestHelper.EncryptObject(content, itemKeyEncryptionKey);
        var valueKeyEncrypted = _sodium.SealCurvedEncrypt(keyBytes.Buffer, itemKeyPair.PublicKey);

        // The item private key is sealed to the current user's public key, which is what later
        // lets GetItemUpdateRequest unseal it with the user secret.
        using var secretBytes = itemKeyPair.PrivateKey.GetSecureByteArray();
        var privateKeyEncrypted = _sodium.SealCurvedEncrypt(
            secretBytes.Buffer,
            _keyPairManager.KeyPair.PublicKey
        );
        // The same sealed item key is signed twice: once with the item key itself and once with
        // the user secret, so the backend can check both the item and the sharer.
        var editorSignature = _sodium.SignData(
            privateKeyEncrypted.ToBase64(),
            itemKeyPair.PrivateKey
        );
        var sharerSignature = _sodium.SignData(
            privateKeyEncrypted.ToBase64(),
            keyPair.Secret
        );

        var valueSignature = _sodium.SignData(valueSerialized.ToBase64(), itemKeyPair.PrivateKey);
        var valueEditorSignature = _sodium.SignData(valueSerialized.ToBase64(), keyPair.Secret);
        // The secret part starts as an empty JSON object under its own freshly generated key, kept
        // apart from the value key and sealed to the secret public key.
        using var secretItemKeyEncryptionKey = _sodium.GenerateKey();
        using var secretValueKeyBytes = secretItemKeyEncryptionKey.GetSecureByteArray();
        var secretValue = _requestHelper.EncryptObject("{}", secretItemKeyEncryptionKey);
        var secretValueKeyEncrypted = _sodium.SealCurvedEncrypt(secretValueKeyBytes.Buffer, secretKeyPair.PublicKey);
        using var secretKeyBytes = secretKeyPair.PrivateKey.GetSecureByteArray();

        var secretPrivateKeyEncrypted = _sodium.SealCurvedEncrypt(
            secretKeyBytes.Buffer,
            _keyPairManager.KeyPair.PublicKey
        );
        var secretEditorSignature = _sodium.SignData(
            secretPrivateKeyEncrypted.ToBase64(),
            secretKeyPair.PrivateKey
        );
        var secretSharerSignature = _sodium.SignData(
            secretPrivateKeyEncrypted.ToBase64(),
            keyPair.Secret
        );

        var secretValueSignature = _sodium.SignData(secretValue.ToBase64(), secretKeyPair.PrivateKey);
        var secretValueEditorSignature = _sodium.SignData(
            secretValue.ToBase64(),
            keyPair.Secret
        );
        // These two signatures bind the secret part to the item key, tying the secret payload and
        // sealed secret key to this particular item.
        var valueSecretSignature = _sodium.SignData(secretValue.ToBase64(), itemKeyPair.PrivateKey);
        var itemSecretSignature = _sodium.SignData(secretPrivateKeyEncrypted.ToBase64(), itemKeyPair.PrivateKey);

        var request = new ItemCreateRequest
        {
            ItemId = itemId,
            Value = valueSerialized,
            EncryptedValueKey = valueKeyEncrypted,
            Type = itemType,
            PublicKey = itemKeyPair.PublicKey,
            ValueSignature = valueSignature,
            EditorSignature = valueEditorSignature,
            Secret = secretValue,
            EncryptedSecretKey = secretValueKeyEncrypted,
            SecretPublicKey = secretKeyPair.PublicKey,
            SecretSignature = secretValueSignature,
            SecretEditorSignature = secretValueEditorSignature,
            ValueSecretSignature = valueSecretSignature,
            DekInfo = keyPair.DataEncryptionKeyInfo,
            Version = keyPair.Version,
            ValueVersion = DateTimeOffset.Now,
            SecretVersion = DateTimeOffset.Now,
            ItemKey = new SentVaultItemKey
            {
                IdentityKeyId = keyPair.Id,
                EncryptedItemPrivateKey = privateKeyEncrypted,
                ItemSignature = editorSignature,
                SharerSignature = sharerSignature,
                EncryptedSecretPrivateKey = secretPrivateKeyEncrypted,
                SecretSignature = secretEditorSignature,
                SecretSharerSignature = secretSharerSignature,
                ItemSecretSignature = itemSecretSignature,
                DekInfo = keyPair.DataEncryptionKeyInfo,
                Version = keyPair.Version,
                FolderId = folderId
            }
        };

        return request;
    }
}
