using Melranex.SecureData;

using EvriLix.Shared.Data;

namespace EvriLix.Data.Tray.Contracts.Cryptography;

/// <summary>
/// The identity key pair and the wrapping of its private key with a master password or a recovery key, each first
/// extended with the user's salt.
/// </summary>
public interface IIdentityCryptographyService
{
    SecureKeyPair GenerateIdentityKeyPair();

    SecureValue ExtendPassword(SecureValue password, byte[] salt);

    EncryptedData EncryptKey(SecureValue key, SecureValue extendedPassword);

    EncryptedData EncryptKeyWithPassword(SecureValue key, SecureValue password, byte[] salt);

    SecureValue DecryptKey(EncryptedData encryptedKey, SecureValue extendedPassword);

    SecureValue DecryptKeyWithPassword(EncryptedData encryptedKey, SecureValue password, byte[] salt);
}
