/*
 * Declares the crypto operations the app calls: random bytes, hashing, symmetric and sealed
 * public-key encryption, signing, and generating keys and key pairs. Secret keys and decrypted
 * output are passed as SecureValue, while public keys, nonces and ciphertext are plain byte
 * arrays. The Unsecured variants return keys as raw byte arrays.
 */
using EvriLix.Shared.Data;
using Melranex.SecureData;

namespace EvriLix.Shared.Contracts.Crypto;

public interface ISodium
{
    string Init();

    byte[] GetRandomBytes(int count);

    byte[] Sha256(string message);

    byte[] ArgonHash(byte[] data, byte[] salt);

    SecureValue SecretDecrypt(byte[] data, SecureValue secretKey);

    SecureValue SealCurvedDecrypt(byte[] data, SecureValue receiverSecretKey, byte[] receiverPublicKey);

    byte[] GenerateNonce();

    SecureValue GenerateKey();

    byte[] GenerateUnsecuredKey();

    byte[] SignData(byte[] data, SecureValue secretKey);

    (byte[] Nonce, byte[] CipherText) SecretEncrypt(byte[] data, SecureValue secretKey);

    byte[] SealCurvedEncrypt(byte[] data, byte[] receiverPublicKey);

    byte[] DeriveEd25519PublicKey(SecureValue privateKey);

    SecureKeyPair GenerateKeyPair();

    (byte[] PublicKey, byte[] PrivateKey) GenerateUnsecuredKeyPair();

    byte[] GetActionSignature(SecureValue secret, string action, DateTimeOffset dateOffset, Guid id);
}
