/*
 * Groups one item's encrypted value, its signatures and related key material, and owns disposal of
 * KeyPair and VolumeKey.
 */
using Melranex.SecureData;
using EvriLix.Data;
using EvriLix.Data.Tray.Models;
using Sodium;
using System;

namespace EvriLix.Infrastructure.Models
{
    public class EncryptedItemValueModel : IDisposable
    {
        public byte[] EncryptedValue { get; set; }

        public byte[] ValueSignature { get; set; }

        public byte[] EditorSignature { get; set; }

        public byte[] EncryptedItemKey { get; set; }

        public KeyPair KeyPair { get; set; }

        public EncryptedItemKeyModel Key { get; set; }

        public UnlockedKeyChain KeyChain { get; set; }

        public SecureByteArray VolumeKey { get; set; }

        /// <summary>
        /// Only KeyPair and VolumeKey are disposed, and either may be null. KeyChain and the byte
        /// arrays are not touched here.
        /// </summary>
        public void Dispose()
        {
            KeyPair?.Dispose();
            VolumeKey?.Dispose();
        }
    }
}
