/*
 * Holds a temporary identity's key material in four byte arrays and hands them to
 * SecureByteArray.Zero on disposal. Every byte-array setter stores the result of Copy on the
 * incoming value, or null for null. The constructor assigns through those same setters, so its
 * arguments take that path too.
 */
using System;
using EvriLix.Core.Extensions;
using Melranex.SecureData;

namespace EvriLix.Share.Models.ShareLockerViaLink
{
    public class TemporaryIdentity : IDisposable
    {
        /// <summary>
        /// These initial empty arrays are replaced by the constructor's setter calls; a null
        /// argument leaves the field null, not empty.
        /// </summary>
        private byte[] _publicKey = Array.Empty<byte>();
        private byte[] _salt = Array.Empty<byte>();
        private byte[] _encryptedPrivateKey = Array.Empty<byte>();
        private byte[] _privateSignature = Array.Empty<byte>();

        public TemporaryIdentity(Guid identityKeyId, 
                                 byte[] publicKey, 
                                 byte[] salt,
                                 byte[] encryptedPrivateKey,
                                 byte[] privateSignature)
        {
            IdentityKeyId = identityKeyId;
            PublicKey = publicKey;
            Salt = salt;
            EncryptedPrivateKey = encryptedPrivateKey;
            PrivateSignature = privateSignature;
        }

        public Guid IdentityKeyId { get; set; }

        public byte[] PublicKey
        {
            get => _publicKey;
            // Getters return the stored array itself, so a caller holding it sees the same array
            // that Dispose later passes to SecureByteArray.Zero.
            set => _publicKey = value?.Copy();
        }

        public byte[] Salt
        {
            get => _salt;
            set => _salt = value?.Copy();
        }

        public byte[] EncryptedPrivateKey
        {
            get => _encryptedPrivateKey;
            set => _encryptedPrivateKey = value?.Copy();
        }

        public byte[] PrivateSignature
        {
            get => _privateSignature;
            set => _privateSignature = value?.Copy();
        }

        /// <summary>
        /// IdentityKeyId is left as is. Only the four byte-array fields are passed to
        /// SecureByteArray.Zero, in declaration order.
        /// </summary>
        public void Dispose()
        {
            SecureByteArray.Zero(_publicKey);
            SecureByteArray.Zero(_salt);
            SecureByteArray.Zero(_encryptedPrivateKey);
            SecureByteArray.Zero(_privateSignature);
        }
    }
}
