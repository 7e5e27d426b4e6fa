/*
 * Carries a container's encrypted user config and its encrypted share-list entries, one byte array
 * each. It also holds the container's two public keys and two version numbers.
 */
namespace EvriLix.Api.Contracts.Container
{
    public class ContainerConfigAndShareListItems
    {
        public byte[] EncryptedUserContainerConfig { get; set; }

        public byte[][] EncryptedContainerShareListItems { get; set; }

        public byte[] ContainerEncryptionPublicKey { get; set; }

        public byte[] SignaturePublicKey { get; set; }

        public int ContainerConfigVersion { get; set; }

        public int CryptoConfigVersions { get; set; }
    }
}
