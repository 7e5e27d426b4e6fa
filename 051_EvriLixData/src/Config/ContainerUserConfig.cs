using System;

namespace EvriLix.Data.Config
{
    /// <summary>
    /// A locker's keys as one user receives them: the locker id, the sender's key chain and public key,
    /// and the keys encrypted to the receiver (nonce and blob) with the sender's signature over them.
    /// </summary>
    public class ContainerUserConfig
    {
        public Guid GUID { get; set; }
        public Guid SenderKeychainId { get; set; }
        public byte[] SenderPublicKey { get; set; }
        public byte[] Nonce { get; set; }
        public byte[] EncryptedSignature { get; set; }
        public byte[] Blob { get; set; }

        public ContainerUserConfig() { }

        public ContainerUserConfig(Guid guid, Guid senderKeychainId, byte[] senderPublicKey, byte[] nonce, byte[] encryptedSignature, byte[] blob)
        {
            GUID = guid;
            SenderKeychainId = senderKeychainId;
            SenderPublicKey = senderPublicKey;
            Nonce = nonce;
            EncryptedSignature = encryptedSignature;
            Blob = blob;
        }
    }
}
