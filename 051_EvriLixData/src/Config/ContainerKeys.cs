namespace EvriLix.Data.Config
{
    /// <summary>
    /// A locker's secret keys: the one that encrypts its contents, the one that signs them, and its
    /// volume key.
    /// </summary>
    public class ContainerKeys
    {
        public byte[] EncryptionSecretKey { get; set; }
        public byte[] SigningSecretKey { get; set; }
        public byte[] VolumeKey { get; set; }

        public ContainerKeys() { }

        public ContainerKeys(byte[] encryptionSecretKey, byte[] signingSecretKey, byte[] volumeKey)
        {
            EncryptionSecretKey = encryptionSecretKey;
            SigningSecretKey = signingSecretKey;
            VolumeKey = volumeKey;
        }

        /// <summary>
        /// Zeroes the keys in place, so every holder of this object sees them cleared.
        /// </summary>
        public void Clear()
        {
            foreach (var key in new[] { EncryptionSecretKey, SigningSecretKey, VolumeKey })
            {
                if (key != null) System.Array.Clear(key, 0, key.Length);
            }
        }
    }
}
