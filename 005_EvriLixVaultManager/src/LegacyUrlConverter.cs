using System;
using System.Security.Cryptography;
using System.Text;

namespace EvriLix.VaultManager;

/// <summary>
/// Turns a legacy storage path of a locker ("objects/...", "icons/...") into the Guid id that the
/// cloud storage now uses: a name-based (version 5) UUID of the path in the locker's namespace, so
/// the same path in the same locker always gives the same id.
/// </summary>
internal static class LegacyUrlConverter
{
    public static Guid ConvertToCloudStorageObjectId(Guid lockerId, string legacyUrl)
    {
        byte[] namespaceBytes = lockerId.ToByteArray(bigEndian: true);
        byte[] nameBytes = Encoding.UTF8.GetBytes(legacyUrl);

        byte[] input = new byte[namespaceBytes.Length + nameBytes.Length];
        namespaceBytes.CopyTo(input, 0);
        nameBytes.CopyTo(input, namespaceBytes.Length);

        byte[] hash = SHA1.HashData(input);
        byte[] uuid = hash[..16];
        uuid[6] = (byte)((uuid[6] & 0x0F) | 0x50);
        uuid[8] = (byte)((uuid[8] & 0x3F) | 0x80);

        return new Guid(uuid, bigEndian: true);
    }
}
