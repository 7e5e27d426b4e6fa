/*
 * Base for stored key pairs. It holds the public key, the encrypted private key, key info, update
 * time and version. A pair counts as unlocked while it also holds a SecureValue secret.
 */
using System.Diagnostics.CodeAnalysis;
using Melranex.SecureData;

namespace EvriLix.Shared.Data;

public abstract class KeyPair
{
    protected KeyPair(
        byte[] publicKey,
        byte[] encryptedPrivateKey,
        string dataEncryptionKeyInfo,
        DateTimeOffset updatedAt,
        string version)
    {
        PublicKey = publicKey;
        EncryptedPrivateKey = encryptedPrivateKey;
        DataEncryptionKeyInfo = dataEncryptionKeyInfo;
        UpdatedAt = updatedAt;
        Version = version;
    }

    /// <summary>
    /// Builds an unlocked copy: the stored fields are taken from the source by reference, and the
    /// given secret is attached.
    /// </summary>
    protected KeyPair(KeyPair keyPair, SecureValue secret)
    {
        PublicKey = keyPair.PublicKey;
        EncryptedPrivateKey = keyPair.EncryptedPrivateKey;
        DataEncryptionKeyInfo = keyPair.DataEncryptionKeyInfo;
        UpdatedAt = keyPair.UpdatedAt;
        Version = keyPair.Version;

        Secret = secret;
    }

    public byte[] PublicKey { get; }
    public byte[] EncryptedPrivateKey { get; }
    public SecureValue? Secret { get; private set; }
    public string DataEncryptionKeyInfo { get; }
    public DateTimeOffset UpdatedAt { get; }
    public string Version { get; }

    /// <summary>
    /// After IsUnlocked returns true, callers can use Secret without a null check.
    /// </summary>
    [MemberNotNullWhen(true, nameof(Secret))]
    public bool IsUnlocked() => Secret is not null;

    public void ClearSecret()
    {
        // Disposes the secret and drops it, so the pair reads as locked again. A repeat call does
        // nothing because Secret is then null.
        Secret?.Dispose();
        Secret = null;
    }
}
