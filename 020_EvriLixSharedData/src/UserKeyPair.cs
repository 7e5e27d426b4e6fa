/*
 * A user key pair adds an id, an encrypted recovery key and a salt to the base fields. The second
 * constructor builds an unlocked copy that carries a secret.
 */
using Melranex.SecureData;

namespace EvriLix.Shared.Data;

public class UserKeyPair : KeyPair
{
    public UserKeyPair(
        Guid id,
        byte[] publicKey,
        byte[] encryptedPrivateKey,
        byte[] encryptedRecoveryKey,
        byte[] salt,
        string dataEncryptionKeyInfo,
        DateTimeOffset updatedAt,
        string version)
    : base(publicKey, encryptedPrivateKey, dataEncryptionKeyInfo, updatedAt, version)
    {
        Id = id;
        EncryptedRecoveryKey = encryptedRecoveryKey;
        Salt = salt;
    }

    /// <summary>
    /// The id, recovery key and salt are taken from the source pair by reference, just as the base
    /// constructor takes its fields.
    /// </summary>
    public UserKeyPair(UserKeyPair keyPair, SecureValue secret): base(keyPair, secret)
    {
        Id = keyPair.Id;
        EncryptedRecoveryKey = keyPair.EncryptedRecoveryKey;
        Salt = keyPair.Salt;
    }

    public Guid Id { get; }
    public byte[] EncryptedRecoveryKey { get; }
    public byte[] Salt { get; }
}
