using System;

namespace EvriLix.Data.Tray.Models
{
    /// <summary>
    /// The user's key chain as the vault keeps it: the identity and the key chain's ids, its public
    /// key, its private key sealed by the master password and by the recovery key, the salt and the
    /// cipher that seal them, whether it is the active one, when it changed and its version.
    /// </summary>
    [Serializable]
    public class UserKeyChain
    {
        public Guid IdentityId { get; set; }
        public Guid Guid { get; set; }
        public byte[] PublicKey { get; set; }
        public EncryptedData EncryptedPrivateKey { get; set; }
        public EncryptedData EncryptedRecoveryKey { get; set; }
        public byte[] Salt { get; set; }
        public string DekInfo { get; set; }
        public bool Active { get; set; }
        public DateTime UpdatedAt { get; set; }
        public string Version { get; set; }

        /// <summary>
        /// Set on a key chain of the older keychain API (ApiUserKeyService.GetLegacyUserKeychains).
        /// </summary>
        public bool IsLegacy { get; set; }

        /// <summary>
        /// A key chain this client can read: its version parses and is of no newer major version than
        /// the one the client writes (Constants.UserKeychainVersion).
        /// </summary>
        public bool IsSupported => System.Version.TryParse(Version, out var version)
            && version.Major <= System.Version.Parse(Defaults.Constants.UserKeychainVersion).Major;

        public UserKeyChain() { }

        public UserKeyChain(Guid identityId, Guid guid, byte[] publicKey, string dekInfo, string version)
            : this(identityId, guid, publicKey, null, null, null, dekInfo, true, DateTime.Now, version) { }

        public UserKeyChain(Guid identityId, Guid guid, byte[] publicKey, EncryptedData encryptedPrivateKey, EncryptedData encryptedRecoveryKey,
            byte[] salt, string dekInfo, bool active, DateTime updatedAt, string version)
        {
            IdentityId = identityId;
            Guid = guid;
            PublicKey = publicKey;
            EncryptedPrivateKey = encryptedPrivateKey;
            EncryptedRecoveryKey = encryptedRecoveryKey;
            Salt = salt;
            DekInfo = dekInfo;
            Active = active;
            UpdatedAt = updatedAt;
            Version = version;
        }
    }
}
