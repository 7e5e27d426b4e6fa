using System;
using System.Text;
using EvriLix.Data;
using Melranex.SecureData;
using Sodium;

namespace EvriLix.Core.Functional.Cryptography
{
    /// <summary>
    /// The libsodium primitives (Sodium.Core) that the key chains, items, shares and configs are sealed and signed with.
    /// Signing pairs are Ed25519; the "curved" sealed boxes convert them to Curve25519. Public key pairs and the plain
    /// sealed and public boxes are Curve25519. Secret boxes are XSalsa20-Poly1305, kept as nonce and ciphertext.
    /// </summary>
    public static class MySodium
    {
        private const int KeyLength = 32;
        private const int KdfSaltLength = 16;

        public static byte[] GetRandomBytes(int count) => SodiumCore.GetRandomBytes(count);

        public static byte[] GenerateVolumeKey() => SecretBox.GenerateKey();

        public static KeyPair GeneratePublicKeyPair() => PublicKeyBox.GenerateKeyPair();

        public static KeyPair GenerateSigningKeyPair() => PublicKeyAuth.GenerateKeyPair();

        public static byte[] SignData(byte[] data, byte[] secretKey) => PublicKeyAuth.SignDetached(data, secretKey);

        /// <summary>Signs the message's UTF-8 bytes.</summary>
        public static byte[] SignData(string message, byte[] secretKey) => SignData(Encoding.UTF8.GetBytes(message), secretKey);

        public static Result<byte[]> SealCurvedEncrypt(byte[] data, byte[] receiverPublicKey) =>
            Try(() => SealedPublicKeyBox.Create(data, PublicKeyAuth.ConvertEd25519PublicKeyToCurve25519PublicKey(receiverPublicKey)));

        public static Result<byte[]> SealCurvedDecrypt(byte[] data, byte[] receiverSecretKey, byte[] receiverPublicKey) =>
            Try(() => SealedPublicKeyBox.Open(data,
                PublicKeyAuth.ConvertEd25519SecretKeyToCurve25519SecretKey(receiverSecretKey),
                PublicKeyAuth.ConvertEd25519PublicKeyToCurve25519PublicKey(receiverPublicKey)));

        public static byte[] SealEncrypt(byte[] data, byte[] receiverPublicKey) => SealedPublicKeyBox.Create(data, receiverPublicKey);

        public static Result<byte[]> SealDecrypt(byte[] data, byte[] receiverSecretKey, byte[] receiverPublicKey) =>
            Try(() => SealedPublicKeyBox.Open(data, receiverSecretKey, receiverPublicKey));

        public static EncryptedData PublicEncrypt(byte[] data, byte[] senderSecretKey, byte[] receiverPublicKey)
        {
            var nonce = PublicKeyBox.GenerateNonce();
            return new EncryptedData(nonce, PublicKeyBox.Create(data, nonce, senderSecretKey, receiverPublicKey));
        }

        public static Result<byte[]> PublicDecrypt(EncryptedData data, byte[] receiverSecretKey, byte[] senderPublicKey) =>
            Try(() => PublicKeyBox.Open(data.Data, data.Nonce, receiverSecretKey, senderPublicKey));

        public static EncryptedData SecretEncrypt(byte[] data, byte[] key)
        {
            var nonce = SecretBox.GenerateNonce();
            return new EncryptedData(nonce, SecretBox.Create(data, nonce, key));
        }

        public static EncryptedData SecretEncrypt(byte[] data, SecureValue key)
        {
            using var keyBytes = key.GetSecureByteArray(true);
            return SecretEncrypt(data, keyBytes.Buffer);
        }

        public static byte[] SecretDecrypt(EncryptedData data, byte[] key) => SecretBox.Open(data.Data, data.Nonce, key);

        public static byte[] SecretDecrypt(EncryptedData data, SecureValue key)
        {
            using var keyBytes = key.GetSecureByteArray(true);
            return SecretDecrypt(data, keyBytes.Buffer);
        }

        public static SecureValue SecretDecryptToSecureValue(EncryptedData data, SecureValue key) =>
            SecureValue.CreateAndDisposeSource(SecretDecrypt(data, key));

        /// <summary>Argon2id (interactive strength) of the password, a 32-byte key; the salt is 16 bytes.</summary>
        public static byte[] ArgonHash(SecureValue password, byte[] salt)
        {
            using var passwordBytes = password.GetSecureByteArray(true);
            return PasswordHash.ArgonHashBinary(passwordBytes.Buffer, salt, PasswordHash.StrengthArgon.Interactive, KeyLength,
                PasswordHash.ArgonAlgorithm.Argon_2ID13);
        }

        public static SecureValue ArgonHashToSecureValue(SecureValue password, byte[] salt) =>
            SecureValue.CreateAndDisposeSource(ArgonHash(password, salt));

        /// <summary>
        /// libsodium's crypto_kdf: BLAKE2b keyed with the master key, salted with the sub key id (little-endian, padded
        /// to 16 bytes) and personalised with the 8-byte context (padded to 16 bytes).
        /// </summary>
        public static byte[] CryptoKdfDeriveFromKey(byte[] masterKey, int subKeyId, int length, byte[] context)
        {
            var salt = new byte[KdfSaltLength];
            BitConverter.GetBytes((ulong)subKeyId).CopyTo(salt, 0);
            var personal = new byte[KdfSaltLength];
            context.CopyTo(personal, 0);
            return GenericHash.HashSaltPersonal(Array.Empty<byte>(), masterKey, salt, personal, length);
        }

        private static Result<byte[]> Try(Func<byte[]> operation)
        {
            try
            {
                return Result.Ok(operation());
            }
            catch (System.Exception e)
            {
                return Result.Fail<byte[]>(e);
            }
        }
    }
}
