using System;

namespace EvriLix.Data
{
    /// <summary>
    /// A ciphertext with the nonce it was sealed with. Stored and sent as one byte run: the
    /// 24-byte nonce first, then the ciphertext.
    /// </summary>
    public class EncryptedData
    {
        public const int NonceLength = 24;

        public byte[] Nonce { get; }
        public byte[] Data { get; }

        public EncryptedData(byte[] nonce, byte[] data)
        {
            Nonce = nonce;
            Data = data;
        }

        /// <summary>
        /// Splits a nonce-then-ciphertext byte run, as GetBytes writes it.
        /// </summary>
        public EncryptedData(byte[] bytes)
        {
            if (bytes == null || bytes.Length < NonceLength)
            {
                throw new ArgumentException($"Encrypted data must hold a {NonceLength}-byte nonce.", nameof(bytes));
            }

            Nonce = bytes.AsSpan(0, NonceLength).ToArray();
            Data = bytes.AsSpan(NonceLength).ToArray();
        }

        public byte[] GetBytes()
        {
            var bytes = new byte[Nonce.Length + Data.Length];
            Nonce.CopyTo(bytes, 0);
            Data.CopyTo(bytes, Nonce.Length);
            return bytes;
        }
    }
}
