/*
 * Builds signed update and delete requests for vault items using the current user's unlocked key
 * pair, and encrypts object content under a symmetric value key. Update requests need the item's
 * keys unwrapped: the user secret opens the item private key, which in turn opens the value key
 * used to re-encrypt content through EncryptObject. Delete requests reuse the item's stored value
 * and signatures and only add a fresh action signature.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.Crypto;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data;
using EvriLix.VaultManager.Contracts;
using EvriLix.VaultManager.Models.Delete;
using EvriLix.VaultManager.Models.Update;
using Melranex.SecureData;

namespace EvriLix.VaultManager.Services;

[SuppressMessage("Roslynator", "RCS1102", Justification = "Lib compatibility")]
internal class ItemRequestHelper : IItemRequestHelper
{
    private readonly IUserKeyPairManager _userKeyPairManager;
    private readonly ISodium _sodium;

    public ItemRequestHelper(IUserKeyPairManager userKeyPairManager, ISodium sodium)
    {
        _sodium = sodium;
        _userKeyPairManager = userKeyPairManager;
    }
    public ItemUpdateRequest GetItemUpdateRequest(
        VaultItem item,
        object content,
        DateTimeOffset timestamp
    )
    {
        // Both request builders refuse to run unless the user key pair is initialized and
        // unlocked, since signing uses its secret.
        if (!_userKeyPairManager.IsKeyPairInitialized() || !_userKeyPairManager.KeyPair.IsUnlocked())
        {
            throw new InvalidOperationException(
                "User key pair was locked when attempted item decryption."
            );
        }

        if (item.EncryptedPrivateKey is null)
        {
            throw new InvalidOperationException(
                "Item doesn't contain it's private key. This indicates that the user cannot decrypt this item."
            );
        }

        // Get key and decrypt the vault item.
        var keyPair = _userKeyPairManager.KeyPair;
        var secret = keyPair.Secret;

        // Sealed-box decryption with the user's secret and public key yields the item private key,
        // which is disposed when the method ends.
        using var itemPrivateKey = _sodium.SealCurvedDecrypt(
            item.EncryptedPrivateKey,
            secret,
            keyPair.PublicKey
        );

        // The value key is sealed to the item public key, so it opens only with the item private
        // key just recovered.
        using var itemValueKey = _sodium.SealCurvedDecrypt(
            item.EncryptedValueKey,
            itemPrivateKey,
            item.PublicKey
        );
        // Serialize the only contents that will be updated.
        var encryptedValue = EncryptObject(content, itemValueKey);
        // Signatures cover the UTF-8 bytes of the base64 text of the ciphertext, not the raw
        // ciphertext bytes.
        var encrypterValueBase64 = Encoding.UTF8.GetBytes(Convert.ToBase64String(encryptedValue));
        // Sign the updated item content
        var valueSignature = _sodium.SignData(encrypterValueBase64, itemPrivateKey);
        var editorSignature = _sodium.SignData(encrypterValueBase64, secret);

        // The action signature takes the operation name, timestamp and item ID, so it is tied to
        // this update of this item at this time.
        var itemActionSignature = _sodium.GetActionSignature(
            secret,
            "item-update",
            timestamp,
            item.Id
        );

        // ValueVersion and Version are copied from the fetched item rather than advanced here.
        var request = new ItemUpdateRequest
        {
            IdentityKeyId = keyPair.Id,
            ItemId = item.Id,
            Value = encryptedValue,
            ValueSignature = valueSignature,
            EditorSignature = editorSignature,
            ValueVersion = item.ValueVersion,
            ActionSignature = itemActionSignature,
            Version = item.Version
        };

        return request;
    }

    public ItemDeleteRequest GetItemDeleteRequest(
        VaultItem item,
        DateTimeOffset timestamp
    )
    {
        if (!_userKeyPairManager.IsKeyPairInitialized() || !_userKeyPairManager.KeyPair.IsUnlocked())
        {
            throw new InvalidOperationException(
                "User key pair was locked when attempted item decryption."
            );
        }

        if (item.EncryptedPrivateKey is null)
        {
            throw new InvalidOperationException(
                "Item doesn't contain it's private key. This indicates that the user cannot decrypt this item."
            );
        }

        var itemActionSignature = _sodium.GetActionSignature(
            _userKeyPairManager.KeyPair.Secret,
            "item-delete",
            timestamp,
            item.Id
        );
        // Value and its signatures are passed through unchanged from the item; only the action
        // signature is new.
        var request = new ItemDeleteRequest
        {
            IdentityKeyId = _userKeyPairManager.KeyPair.Id,
            ItemId = item.Id,
            Value = item.Value,
            ValueSignature = item.ValueSignature,
            EditorSignature = item.EditorSignature,
            ValueVersion = item.ValueVersion,
            ActionSignature = itemActionSignature
        };

        return request;
    }
    public byte[] EncryptObject(object content, SecureValue valueKey)
    {
        var contentJson = content.FromObjectToJson();
        var contentJsonBytes = Encoding.UTF8.GetBytes(contentJson);
        var (nonce, cypher) = _sodium.SecretEncrypt(contentJsonBytes, valueKey);
        // The output is the nonce followed by the ciphertext, so a reader must split the nonce off
        // the front before decrypting.
        byte[] encryptedBytes = [.. nonce, .. cypher];
        return encryptedBytes;
    }
}
