/*
 * Builds signed update and delete requests for existing vault items, and encrypts objects for them
 * and for item creation. Both request builders require an initialized, unlocked user key pair and
 * an item that carries its encrypted private key. Updates walk the key chain from the user
 * identity secret to the item secret to the value key, then re-encrypt the new content under that
 * same value key; deletes resend the stored value and signatures with only a fresh action
 * signature.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using Melranex.SecureData;
using System.Text;
using EvriLix.VaultManager.Models.Delete;
using EvriLix.VaultManager.Models.Update;

namespace EvriLix.VaultManager;

internal class ItemRequestHelper : IItemRequestHelper
{
    private readonly IUserKeyPairManager _userKeyPairManager;

    private readonly ISodium _sodium;

    public ItemRequestHelper(IUserKeyPairManager userKeyPairManager, ISodium sodium)
    {
        _sodium = sodium;
        _userKeyPairManager = userKeyPairManager;
    }

    public ItemUpdateRequest GetItemUpdateRequest(VaultItem item,
                                                  object content,
                                                  DateTimeOffset timestamp)
    {
        if (!_userKeyPairManager.IsKeyPairInitialized() || !_userKeyPairManager.KeyPair.IsUnlocked())
        {
            throw new InvalidOperationException("User key pair was locked when attempted item decryption.");
        }

        if (item.EncryptedPrivateKey is null)
        {
            throw new InvalidOperationException("Item doesn't contain it's private key. This indicates that the user cannot decrypt this item.");
        }

        var keyPair = _userKeyPairManager.KeyPair;
        var identitySecret = keyPair.Secret;
        // Opens the item private key with the user's secret and public key, then uses it to open
        // the value key, so the stored value key is reused rather than replaced.
        using var itemSecret = _sodium.SealCurvedDecrypt(item.EncryptedPrivateKey!, identitySecret, keyPair.PublicKey);
        using var valueKey = _sodium.SealCurvedDecrypt(item.EncryptedValueKey!, itemSecret, item.PublicKey);
        var encryptedValue = EncryptObject(content, valueKey);
        // Signatures cover the UTF-8 bytes of the Base64 text of the ciphertext, signed once by
        // the item secret and once by the identity.
        var encodedValue = Encoding.UTF8.GetBytes(Convert.ToBase64String(encryptedValue));
        var valueSignature = _sodium.SignData(encodedValue, itemSecret);
        var editorSignature = _sodium.SignData(encodedValue, identitySecret);
        // Binds the user's identity to the action name, the timestamp and this item id.
        var actionSignature = _sodium.GetActionSignature(identitySecret, "item-update", timestamp, item.Id);

        // ValueVersion and Version are copied from the item, not advanced.
        return new ItemUpdateRequest()
        {
            IdentityKeyId = keyPair.Id,
            ItemId = item.Id,
            Value = encryptedValue,
            ValueSignature = valueSignature,
            EditorSignature = editorSignature,
            ValueVersion = item.ValueVersion,
            ActionSignature = actionSignature,
            Version = item.Version
        };
    }

    public ItemDeleteRequest GetItemDeleteRequest(VaultItem item,
                                                  DateTimeOffset timestamp)
    {
        if (!_userKeyPairManager.IsKeyPairInitialized() || !_userKeyPairManager.KeyPair.IsUnlocked())
        {
            throw new InvalidOperationException("User key pair was locked when attempted item decryption.");
        }

        if (item.EncryptedPrivateKey is null)
        {
            throw new InvalidOperationException("Item doesn't contain it's private key. This indicates that the user cannot decrypt this item.");
        }

        // Only the action signature is new; the value and its signatures are passed back unchanged
        // from the item.
        var actionSignature = _sodium.GetActionSignature(_userKeyPairManager.KeyPair.Secret, "item-delete", timestamp, item.Id);

        return new ItemDeleteRequest
        {
            IdentityKeyId = _userKeyPairManager.KeyPair.Id,
            ItemId = item.Id,
            Value = item.Value,
            ValueSignature = item.ValueSignature,
            EditorSignature = item.EditorSignature,
            ValueVersion = item.ValueVersion,
            ActionSignature = actionSignature
        };
    }

    /// <summary>
    /// Serializes content to JSON, encrypts its UTF-8 bytes with the value key, and returns
    /// ciphertext followed by nonce; e.g. a 40-byte ciphertext and a 24-byte nonce give 64 bytes
    /// with the nonce starting at index 40.
    /// </summary>
    public byte[] EncryptObject(object content, SecureValue valueKey)
    {
        // Blocks on the async serializer so the method can stay synchronous.
        var jsonContent = content.FromObjectToJson().GetAwaiter().GetResult();
        var byteContent = Encoding.UTF8.GetBytes(jsonContent);

        // Encrypt content using libsodium
        var (encryptedMainContent, encryptedMainNonce) = _sodium.SecretEncrypt(byteContent, valueKey);

        // Mirror desktop implementation - concatenate raw bytes only
        var encryptedArray1 = encryptedMainContent;
        var encryptedArray2 = encryptedMainNonce;

        // Pre-allocate array with exact size
        var resultArray = new byte[encryptedArray1.Length + encryptedArray2.Length];
        var offset = 0;

        // Copy encrypted content first
        var firstSpan = new ReadOnlySpan<byte>(encryptedArray1);
        firstSpan.CopyTo(resultArray.AsSpan(offset, firstSpan.Length));
        offset += firstSpan.Length;

        // Copy nonce second
        var secondSpan = new ReadOnlySpan<byte>(encryptedArray2);
        secondSpan.CopyTo(resultArray.AsSpan(offset, secondSpan.Length));
        offset += secondSpan.Length;

        return resultArray;
    }
}
