using Melranex.SecureData;

namespace EvriLix.Shared.Data;

/// <summary>
/// Holds a decrypted private key; disposing the pair disposes that key.
/// </summary>
public sealed class SecureKeyPair : IDisposable
{
    public SecureKeyPair(byte[] publicKey, SecureValue privateKey)
    {
        // Null arguments are rejected so Dispose can call the key without a check.
        PublicKey = publicKey ?? throw new ArgumentNullException(nameof(publicKey));
        PrivateKey = privateKey ?? throw new ArgumentNullException(nameof(privateKey));
    }

    /// <summary>
    /// Takes a generated pair over: its private key goes into a SecureValue and the source bytes are zeroed.
    /// </summary>
    public static SecureKeyPair CreateAndDisposeSource(Sodium.KeyPair keyPair)
        => new SecureKeyPair(keyPair.PublicKey, SecureValue.CreateAndDisposeSource(keyPair.PrivateKey));

    /// <summary>
    /// Takes a fetched pair over: the private key goes into a SecureValue and its source is zeroed; the
    /// public key is copied, since its caller zeroes its source too.
    /// </summary>
    public static SecureKeyPair CreateAndDisposeSource(byte[] publicKey, byte[] privateKey)
        => new SecureKeyPair((byte[])publicKey.Clone(), SecureValue.CreateAndDisposeSource(privateKey));

    public byte[] PublicKey { get; }
    public SecureValue PrivateKey { get; }

    public void Dispose()
    {
        PrivateKey.Dispose();
    }
}
