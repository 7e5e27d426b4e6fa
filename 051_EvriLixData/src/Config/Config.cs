using System;
using System.Collections.Generic;

namespace EvriLix.Data.Config
{
    /// <summary>
    /// A locker's own config, kept as "_locker.config" in its encrypted folder: its id, its public keys,
    /// the versions of its config and of its crypto config, and the users it is shared with.
    /// </summary>
    public class Config
    {
        public Guid GUID { get; set; }
        public byte[] EncryptionPublicKey { get; set; }
        public byte[] SigningPublicKey { get; set; }
        public int ConfigVersion { get; set; }
        public int CryptoConfigVersion { get; set; }
        public List<ConfigUser> Users { get; set; }

        public Config() { }

        public Config(Guid guid, byte[] encryptionPublicKey, byte[] signingPublicKey, int configVersion, int cryptoConfigVersion, List<ConfigUser> users = null)
        {
            GUID = guid;
            EncryptionPublicKey = encryptionPublicKey;
            SigningPublicKey = signingPublicKey;
            ConfigVersion = configVersion;
            CryptoConfigVersion = cryptoConfigVersion;
            Users = users;
        }
    }
}
