/*
 * Extends a user key chain with an in-memory secret, held as a SecureValue and marked
 * NonSerialized so it stays out of serialized state. The secret is set once, through a constructor
 * or SetSecret, read back as clones or as a SecureByteArray, and disposed by Clear, after which it
 * can be set again. LockKeyChain returns a plain UserKeyChain with the same stored fields and no
 * secret.
 */
using System;
using Melranex.SecureData;
using EvriLix.Data.Tray.Models;

namespace EvriLix.Data
{
    public class UnlockedKeyChain : UserKeyChain
    {
        /// <summary>
        /// Null means no secret is held; IsSecretSet and both getters rely on this.
        /// </summary>
        [NonSerialized]
        private SecureValue _secretKey;

        public UnlockedKeyChain() { }

        public UnlockedKeyChain(UserKeyChain keyChain)
            :base(keyChain.IdentityId, keyChain.Guid, keyChain.PublicKey, keyChain.EncryptedPrivateKey, keyChain.EncryptedRecoveryKey, keyChain.Salt, keyChain.DekInfo, keyChain.Active, keyChain.UpdatedAt, keyChain.Version) { }

        public UnlockedKeyChain(UserKeyChain keyChain, SecureValue secret)
            : this(keyChain)
        {
            SetSecret(secret);
        }

        public UnlockedKeyChain(Guid identityId, Guid keychainId, byte[] publicKey, EncryptedData encryptedPrivateKey, EncryptedData encryptedRecoveryKey, byte[] salt, string dekInfo, bool active, DateTime updatedAt, string version) 
            : base(identityId, keychainId, publicKey, encryptedPrivateKey, encryptedRecoveryKey, salt, dekInfo, active, updatedAt, version)
        {

        }

        /// <summary>
        /// Builds a new key chain with a fresh random Guid and a fixed dekInfo, marked active and
        /// stamped with the current UTC time.
        /// </summary>
        public UnlockedKeyChain(Guid identityId, byte[] publicKey, EncryptedData encryptedPrivateKey, EncryptedData encryptedRecoveryKey, SecureValue secret, string version, byte[] salt)
            : base(identityId, Guid.NewGuid(), publicKey, encryptedPrivateKey, encryptedRecoveryKey, salt, "XChaCha20-Poly1305-IETF", true, DateTime.UtcNow, version)
        {
            SetSecret(secret);
        }

        /// <summary>
        /// Passes null for both encrypted keys and the salt.
        /// </summary>
        public UnlockedKeyChain(Guid folderItemId, Guid keyChainUuid, byte[] publicKey, string dekInfo, string version) 
            : base(folderItemId, keyChainUuid, publicKey, null, null, null, dekInfo, true, DateTime.Now, version)
        {
        }

        public bool IsSecretSet()
        {
            return this._secretKey != null;
        }

        public bool SetSecret(SecureValue secret)
        {
            // The first secret wins: a second call returns false and leaves the stored secret
            // unchanged.
            if (this.IsSecretSet())
            {
                return false;
            }

            this._secretKey = secret.Clone();

            return true;
        }

        /// <summary>
        /// Returns null when no secret is held.
        /// </summary>
        public SecureValue GetSecret()
        {
            return this._secretKey?.Clone();
        }

        public SecureByteArray GetSecretBytes()
        {
            return this._secretKey?.GetSecureByteArray(true);
        }

        public void Clear()
        {
            this._secretKey?.Dispose();
            this._secretKey = null;
        }

        public UserKeyChain LockKeyChain()
        {
            return new UserKeyChain(
                IdentityId,
                Guid,
                PublicKey,
                EncryptedPrivateKey,
                EncryptedRecoveryKey,
                Salt,
                DekInfo,
                Active,
                UpdatedAt,
                Version);
        }
    }
}
