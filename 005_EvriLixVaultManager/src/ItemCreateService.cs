/*
 * Builds the request that creates a new vault item, producing every key, ciphertext and signature
 * on the client. The content is encrypted under a fresh value key, that key is sealed to the item
 * public key, and the item private key is sealed to the user's identity public key, forming a
 * chain from the user down to the value. A companion secret follows the same layering with its own
 * key pair and key. The user key pair must be initialized and unlocked first; nothing is sent
 * here, and the caller receives the request object.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using Melranex.SecureData;
using EvriLix.VaultManager.Models.Create;
using System.Text;

namespace EvriLix.VaultManager;

internal class ItemCreateService : IItemCreateService
{
    private readonly ISodium _sodium;
    private readonly IUserKeyPairManager _keyPairManager;
    private readonly IItemRequestHelper _requestHelper;

    public ItemCreateService(ISodium sodium, IItemRequestHelper requestHelper, IUserKeyPairManager keyPairManager)
    {
        _requestHelper = requestHelper;
        _sodium = sodium;
        _keyPairManager = keyPairManager;
    }

    public ItemCreateRequest CreateVaultItem(Guid itemId,
                                             object content,
                                             ItemType itemType,
                                             Guid? folderId,
                                             SecureKeyPair itemKeyPair,
                                             SecureKeyPair secretKeyPair)
    {
        // Both checks run before any key is generated, so a locked identity throws
        // InvalidOperationException without producing partial output.
        if (!_keyPairManager.IsKeyPairInitialized() || !_keyPairManager.KeyPair.IsUnlocked())
        {
            throw new InvalidOperationException("User key pair was locked when attempted item decryption.");
        }

        var keyPair = _keyPairManager.KeyPair;

        // A new symmetric value key for each item; the using declarations dispose the key and its
        // byte copy when the method returns.
        using var valueKey = _sodium.GenerateKey();
        using var valueKeyBuffer = valueKey.GetSecureByteArray();

        var encryptedContent = _requestHelper.EncryptObject(content, valueKey);

        // Seals the raw value key bytes to the item public key, the first link of the key chain.
        var sealedEncryptedValueKey = _sodium.SealCurvedEncrypt(valueKeyBuffer.Buffer, itemKeyPair.PublicKey);

        using var itemPrivateKeyBuffer = itemKeyPair.PrivateKey.GetSecureByteArray();
        // The item private key is sealed to the user's public key, giving the user's identity a
        // way to reach the item key.
        var encryptedPrivateKey = _sodium.SealCurvedEncrypt(itemPrivateKeyBuffer.Buffer, _keyPairManager.KeyPair.PublicKey);

        // Each signature covers the UTF-8 bytes of the Base64 text of the ciphertext, not the raw
        // bytes; the item key and the user identity key each sign the sealed item private key.
        var itemSignature = _sodium.SignData(Encoding.UTF8.GetBytes(encryptedPrivateKey.ToBase64()), itemKeyPair.PrivateKey);
        var sharerSignature = _sodium.SignData(Encoding.UTF8.GetBytes(encryptedPrivateKey.ToBase64()), keyPair.Secret);

        // The same pair of signers, item key and identity, covers the encrypted content.
        var valueSignature = _sodium.SignData(Encoding.UTF8.GetBytes(encryptedContent.ToBase64()), itemKeyPair.PrivateKey);
        var editorSignature = _sodium.SignData(Encoding.UTF8.GetBytes(encryptedContent.ToBase64()), keyPair.Secret);

        // The secret starts as an encrypted empty JSON object under its own fresh key, which is
        // sealed to the secret public key as the value key is to the item's.
        using var secretKey = _sodium.GenerateKey();
        using var secretValueKeyBuffer = secretKey.GetSecureByteArray();
        var encryptedSecret = _requestHelper.EncryptObject("{}", secretKey);
        var sealedEncryptedSecretKey = _sodium.SealCurvedEncrypt(secretValueKeyBuffer.Buffer, secretKeyPair.PublicKey);

        // The secret private key is sealed to the user's public key, mirroring the item private
        // key above.
        using var secretKeyBuffer = secretKeyPair.PrivateKey.GetSecureByteArray();
        var encryptedSecretKey = _sodium.SealCurvedEncrypt(secretKeyBuffer.Buffer, _keyPairManager.KeyPair.PublicKey);

        // The sealed secret key and the encrypted secret are signed by the secret key and by the
        // user identity.
        var secretKeySignature = _sodium.SignData(Encoding.UTF8.GetBytes(encryptedSecretKey.ToBase64()), secretKeyPair.PrivateKey);
        var secretKeySharerSignature = _sodium.SignData(Encoding.UTF8.GetBytes(encryptedSecretKey.ToBase64()), keyPair.Secret);
        var secretSignature = _sodium.SignData(Encoding.UTF8.GetBytes(encryptedSecret.ToBase64()), secretKeyPair.PrivateKey);

        var secretSharerSignature = _sodium.SignData(Encoding.UTF8.GetBytes(encryptedSecret.ToBase64()), keyPair.Secret);

        // The item key also signs the encrypted secret and the sealed secret key, tying the secret
        // to this item.
        var secretValueSignature = _sodium.SignData(Encoding.UTF8.GetBytes(encryptedSecret.ToBase64()), itemKeyPair.PrivateKey);
        var itemSecretSignature = _sodium.SignData(Encoding.UTF8.GetBytes(encryptedSecretKey.ToBase64()), itemKeyPair.PrivateKey);

        // ValueVersion and SecretVersion both come from the local clock at the moment the request
        // is built.
        return new ItemCreateRequest
        {
            ItemId = itemId,
            Value = encryptedContent,
            EncryptedValueKey = sealedEncryptedValueKey,
            Type = itemType,
            PublicKey = itemKeyPair.PublicKey,
            ValueSignature = valueSignature,
            EditorSignature = editorSignature,
            Secret = encryptedSecret,
            EncryptedSecretKey = sealedEncryptedSecretKey,
            SecretPublicKey = secretKeyPair.PublicKey,
            SecretSignature = secretSignature,
            SecretEditorSignature = secretSharerSignature,
            ValueSecretSignature = secretValueSignature,
            DekInfo = keyPair.DataEncryptionKeyInfo,
            Version = keyPair.Version,
            ValueVersion = DateTimeOffset.Now,
            SecretVersion = DateTimeOffset.Now,
            ItemKey = new SentVaultItemKey
            {
                IdentityKeyId = keyPair.Id,
                EncryptedItemPrivateKey = encryptedPrivateKey,
                ItemSignature = itemSignature,
                SharerSignature = sharerSignature,
                EncryptedSecretPrivateKey = encryptedSecretKey,
                SecretSignature = secretKeySignature,
                SecretSharerSignature = secretKeySharerSignature,
                ItemSecretSignature = itemSecretSignature,
                DekInfo = keyPair.DataEncryptionKeyInfo,
                Version = keyPair.Version,
                FolderId = folderId
            }
        };
    }
}
