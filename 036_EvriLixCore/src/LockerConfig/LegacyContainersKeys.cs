using EvriLix.Data.Config;

namespace EvriLix.Core.LockerConfig
{
    /// <summary>
    /// A locker's keys in the legacy layout, as sealed to an older account key chain; read with
    /// <see cref="ContainerKeysResolver"/> and turned into the current <see cref="ContainerKeys"/>.
    /// </summary>
    public class LegacyContainersKeys
    {
        public byte[] EncryptionSecretKey { get; set; }
        public byte[] SigningSecretKey { get; set; }
        public byte[] VolumeKey { get; set; }

        public ContainerKeys ToContainerKeys() => new ContainerKeys(EncryptionSecretKey, SigningSecretKey, VolumeKey);
    }
}
