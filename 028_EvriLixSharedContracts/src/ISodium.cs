/*
 * Declares the cryptographic primitives the app calls: hashing, random bytes, symmetric and sealed
 * encryption, signing and key generation. Secret keys and decrypted output travel as SecureValue,
 * while the methods named Unsecured return plain byte arrays.
 */
using System;
using EvriLix.Shared.Data;
using Melranex.SecureData;

namespace EvriLix.Shared.Contracts;

public interface ISodium
{
    string Init();
    byte[] GetRandomBytes(int count);
    byte[] Sha256(string message);
    byte[] ArgonHash(byte[] data, byte[] salt);
    SecureValue SecretDecrypt(byte[] data, SecureValue secretKey);
    /// <summary>
    /// Decryption takes both the receiver's secret and public key, while SealCurvedEncrypt needs
    /// only the public key.
    /// </summary>
    SecureValue SealCurvedDecrypt(byte[] data, SecureValue receiverSecretKey, byte[] receiverPublicKey);

    byte[] GenerateNonce();
    SecureValue GenerateKey();
    byte[] GenerateUnsecuredKey();

    byte[] SignData(byte[] data, SecureValue secretKey);

    (byte[] ciphertext, byte[] nonce) SecretEncrypt(byte[] data, SecureValue secretKey);
    byte[] SealCurvedEncrypt(byte[] data, byte[] receiverPublicKey);
    byte[] DeriveEd25519PublicKey(SecureValue privateKey);

    SecureKeyPair GenerateKeyPair();
    (byte[] publicKey, byte[] privateKey) GenerateUnsecuredKeyPair();

    byte[] GetActionSignature(SecureValue secret, string action, DateTimeOffset dateOffset, Guid id);
}
