/*
 * Decrypts a vault item's value into a typed locker object through a three-step key chain. The
 * user's secret key opens the item's private key, that key opens the item's value key, and the
 * value key decrypts the value. All intermediate secrets are disposed when the method returns.
 * Empty or shadow-locker plaintext raises ShadowLockerException, schema errors raise
 * LockerStructureCorruptionException, and valid JSON is deserialized. The two public methods
 * differ only in the target type and the schema used.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using EvriLix.VaultManager.Models.Values;
using EvriLix.VaultManager.Exceptions;

namespace EvriLix.VaultManager;

internal class ValueDecryptor : IValueDecryptor
{
    private readonly IUserKeyPairManager _keyPairManager;
    private readonly IJsonValidator _jsonValidator;
    private readonly ISodium _sodium;

    public ValueDecryptor(IUserKeyPairManager keyPairManager, ISodium sodium, IJsonValidator jsonValidator)
    {
        _keyPairManager = keyPairManager;
        _sodium = sodium;
        _jsonValidator = jsonValidator;
    }

    public Task<DecryptedLockerDefinition> GetFolderValue(VaultItem item) =>
        GetEncryptedItem<DecryptedLockerDefinition>(item, LockerJsonSchemas.LockerPropertiesSchema);

    public Task<DecryptedLockerFileTree> GetFileList(VaultItem item) =>
        GetEncryptedItem<DecryptedLockerFileTree>(item, LockerJsonSchemas.LockerFileTreeSchema);

    private async Task<T> GetEncryptedItem<T>(VaultItem item, string jsonSchema)
    {
        // The user's secret key is needed for the first decryption step, so an uninitialized or
        // locked pair fails before any secret is touched.
        if (_keyPairManager.IsKeyPairInitialized() is false || _keyPairManager.KeyPair.IsUnlocked() is false)
        {
            throw new InvalidOperationException("User key pair was locked when attempted item decryption.");
        }

        if (item.EncryptedPrivateKey == null)
        {
            throw new InvalidOperationException("Item doesn't contain it's private key. This indicates that the user cannot decrypt this item.");
        }

        using var decryptedPrivateKey = _sodium.SealCurvedDecrypt(item.EncryptedPrivateKey, _keyPairManager.KeyPair.Secret, _keyPairManager.KeyPair.PublicKey);
        // The item's public key is paired with the decrypted private key to open the sealed value
        // key.
        using var decryptedItemKey = _sodium.SealCurvedDecrypt(item.EncryptedValueKey, decryptedPrivateKey, item.PublicKey);
        using var decryptedValue = _sodium.SecretDecrypt(item.Value, decryptedItemKey);
        using var valueBytes = decryptedValue.GetSecureByteArray();

        var valueBytesBuffer = valueBytes.Buffer;
        // The length check comes first because IsShadowLocker reads buffer[0], which would throw
        // on an empty buffer.
        if (valueBytesBuffer.Length == 0 || IsShadowLocker(valueBytesBuffer))
        {
            throw new ShadowLockerException();
        }

        // Validation runs on the raw bytes before deserialization, so a structurally wrong locker
        // never produces a partly filled object.
        var errors = _jsonValidator.Validate(valueBytesBuffer, jsonSchema);
        if (errors.Length > 0)
        {
            throw new LockerStructureCorruptionException(errors);
        }

        return await valueBytesBuffer.FromJsonToObject<T>();
    }

    /// <summary>
    /// Returns true if the first byte equals 8 or if the ASCII bytes of "shadow-locker" appear
    /// anywhere in the buffer.
    /// </summary>
    private static bool IsShadowLocker(ReadOnlySpan<byte> buffer)
    {
        const string shadowLockerMarker = "shadow-locker";

        if (buffer[0] == 8)
        {
            return true;
        }

        // Thirteen bytes, one per marker character; each cast keeps the character's code unchanged
        // because the marker is pure ASCII.
        var pattern = new byte[]
        {
            (byte)shadowLockerMarker[0],
            (byte)shadowLockerMarker[1],
            (byte)shadowLockerMarker[2],
            (byte)shadowLockerMarker[3],
            (byte)shadowLockerMarker[4],
            (byte)shadowLockerMarker[5],
            (byte)shadowLockerMarker[6],
            (byte)shadowLockerMarker[7],
            (byte)shadowLockerMarker[8],
            (byte)shadowLockerMarker[9],
            (byte)shadowLockerMarker[10],
            (byte)shadowLockerMarker[11],
            (byte)shadowLockerMarker[12]
        };

        return buffer.IndexOf(pattern) > -1;
    }
}
