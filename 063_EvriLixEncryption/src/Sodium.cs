using System.Text;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using Melranex.SecureData;
using Sodium;

namespace EvriLix.Encryption;

/// <summary>
/// The cryptographic primitives on libsodium (Sodium.Core). Key pairs are Ed25519: they sign, and the "curved" sealed
/// boxes convert them to Curve25519. Secret boxes are XSalsa20-Poly1305, with the 24-byte nonce handed back beside the
/// ciphertext (to encrypt) or read from the end of the data (to decrypt).
/// </summary>
internal class Sodium : ISodium
{
    private const int KeyLength = 32;
    private const int SecretBoxNonceLength = 24;
    private const int AesGcmNonceLength = 12;

    public string Init() => SodiumCore.SodiumVersionString();

    public byte[] GetRandomBytes(int count) => SodiumCore.GetRandomBytes(count);

    public byte[] Sha256(string message) => CryptoHash.Sha256(Encoding.UTF8.GetBytes(message));

    public byte[] ArgonHash(byte[] data, byte[] salt) =>
        PasswordHash.ArgonHashBinary(data, salt, PasswordHash.StrengthArgon.Interactive, KeyLength, PasswordHash.ArgonAlgorithm.Argon_2ID13);

    public SecureValue SecretDecrypt(byte[] data, SecureValue secretKey)
    {
        if (data.Length < SecretBoxNonceLength)
        {
            throw new ArgumentException("The data is shorter than its nonce.", nameof(data));
        }

        var ciphertext = data[..^SecretBoxNonceLength];
        var nonce = data[^SecretBoxNonceLength..];
        using var key = secretKey.GetSecureByteArray(true);
        return SecureValue.CreateAndDisposeSource(SecretBox.Open(ciphertext, nonce, key.Buffer));
    }

    public SecureValue SealCurvedDecrypt(byte[] data, SecureValue receiverSecretKey, byte[] receiverPublicKey)
    {
        using var secret = receiverSecretKey.GetSecureByteArray(true);
        var curveSecret = PublicKeyAuth.ConvertEd25519SecretKeyToCurve25519SecretKey(secret.Buffer);
        try
        {
            var curvePublic = PublicKeyAuth.ConvertEd25519PublicKeyToCurve25519PublicKey(receiverPublicKey);
            return SecureValue.CreateAndDisposeSource(SealedPublicKeyBox.Open(data, curveSecret, curvePublic));
        }
        finally
        {
            SecureByteArray.Zero(curveSecret);
        }
    }

    public byte[] GenerateNonce() => SodiumCore.GetRandomBytes(AesGcmNonceLength);

    public SecureValue GenerateKey() => SecureValue.CreateAndDisposeSource(GenerateUnsecuredKey());

    public byte[] GenerateUnsecuredKey() => SodiumCore.GetRandomBytes(KeyLength);

    public byte[] SignData(byte[] data, SecureValue secretKey)
    {
        using var secret = secretKey.GetSecureByteArray(true);
        return PublicKeyAuth.SignDetached(data, secret.Buffer);
    }

    public (byte[] ciphertext, byte[] nonce) SecretEncrypt(byte[] data, SecureValue secretKey)
    {
        var nonce = SecretBox.GenerateNonce();
        using var key = secretKey.GetSecureByteArray(true);
        return (SecretBox.Create(data, nonce, key.Buffer), nonce);
    }

    public byte[] SealCurvedEncrypt(byte[] data, byte[] receiverPublicKey) =>
        SealedPublicKeyBox.Create(data, PublicKeyAuth.ConvertEd25519PublicKeyToCurve25519PublicKey(receiverPublicKey));

    public byte[] DeriveEd25519PublicKey(SecureValue privateKey)
    {
        using var secret = privateKey.GetSecureByteArray(true);
        return PublicKeyAuth.ExtractEd25519PublicKeyFromEd25519SecretKey(secret.Buffer);
    }

    public SecureKeyPair GenerateKeyPair()
    {
        var (publicKey, privateKey) = GenerateUnsecuredKeyPair();
        return new SecureKeyPair(publicKey, SecureValue.CreateAndDisposeSource(privateKey));
    }

    public (byte[] publicKey, byte[] privateKey) GenerateUnsecuredKeyPair()
    {
        var keyPair = PublicKeyAuth.GenerateKeyPair();
        return (keyPair.PublicKey, keyPair.PrivateKey);
    }

    /// <summary>Signs the Unix time in seconds, the action and the id, joined with nothing between them.</summary>
    public byte[] GetActionSignature(SecureValue secret, string action, DateTimeOffset dateOffset, Guid id) =>
        SignData(Encoding.UTF8.GetBytes($"{dateOffset.ToUnixTimeSeconds()}{action}{id}"), secret);
}
