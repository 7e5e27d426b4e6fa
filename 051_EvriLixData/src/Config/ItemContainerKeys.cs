using System;

namespace EvriLix.Data.Config
{
    /// <summary>
    /// What the vault keeps for a locker: its name, its id, its keys, the versions of its config and
    /// of its crypto config, and, for a cloud locker, the shard that stores it.
    /// </summary>
    public class ItemContainerKeys
    {
        public string LockerName { get; set; }
        public Guid Guid { get; set; }
        public ContainerKeys Keys { get; set; }
        public string ConfigVersion { get; set; }
        public int CryptoConfigVersion { get; set; }
        public string ShardUrl { get; set; }
        /// <summary>
        /// Set on a locker whose deletion is pending: the tray neither requests nor restores it.
        /// </summary>
        public bool MarkedForDeletion { get; set; }

        public ItemContainerKeys() { }

        public ItemContainerKeys(string lockerName, Guid guid, ContainerKeys keys, string configVersion, int cryptoConfigVersion, string shardUrl)
        {
            LockerName = lockerName;
            Guid = guid;
            Keys = keys;
            ConfigVersion = configVersion;
            CryptoConfigVersion = cryptoConfigVersion;
            ShardUrl = shardUrl;
        }
    }
}
