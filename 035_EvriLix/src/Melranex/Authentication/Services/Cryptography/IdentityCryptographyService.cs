/*
 * Wraps the MySodium helpers that protect the identity key. It creates a signing key pair,
 * stretches a password and salt through an Argon hash into an extended password, and encrypts or
 * decrypts a key under that extended password. The WithPassword variants run ExtendPassword and
 * then the secret-key step, so decrypting needs the same password and salt that were used to
 * encrypt.
 */
using Melranex.SecureData;
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Data;
using EvriLix.Data.Tray.Contracts.Cryptography;
using EvriLix.Shared.Data;
using System;

namespace Melranex.Authentication.Services.Cryptography;

public class IdentityCryptographyService : IIdentityCryptographyService
{
    public SecureKeyPair GenerateIdentityKeyPair()
    {
        return SecureKeyPair.CreateAndDisposeSource(MySodium.GenerateSigningKeyPair());
    }
    
    public SecureValue ExtendPassword(SecureValue password, byte[] salt)
    {
        return MySodium.ArgonHashToSecureValue(password, salt);
    }

    public EncryptedData EncryptKey(SecureValue key, SecureValue extendedPassword)
    {
        // The using declaration disposes this byte-array copy of the key once encryption returns.
        using var privateKeyData = key.GetSecureByteArray(true);
        return MySodium.SecretEncrypt(privateKeyData.Buffer, extendedPassword);
    }

    public EncryptedData EncryptKeyWithPassword(SecureValue key, SecureValue password, byte[] salt)
    {
        var extendedPassword = ExtendPassword(password, salt);
        return EncryptKey(key, extendedPassword);
    }

    public SecureValue DecryptKey(EncryptedData encryptedKey, SecureValue extendedPassword)
    {
        return MySodium.SecretDecryptToSecureValue(encryptedKey, extendedPassword);
    }

    public SecureValue DecryptKeyWithPassword(EncryptedData encryptedKey, SecureValue password, byte[] salt)
    {
        var extendedPassword = ExtendPassword(password, salt);
        return MySodium.SecretDecryptToSecureValue(encryptedKey, extendedPassword);
    }
}
