/*
 * Derives keys with HMAC-SHA256 in two steps. Extract keys the HMAC with the salt and hashes the
 * input key material into a pseudorandom key, and Expand stretches that key into as many bytes as
 * requested. DeriveKey runs the two steps in order. One HMAC instance serves every hash and is
 * released by Dispose.
 */
using System;
using System.Security.Cryptography;

namespace EvriLix.FileSystem.Mounter.Helpers.Crypto
{
    public class Hkdf : IDisposable
    {
        private readonly HMACSHA256 _hmac;

        public Hkdf()
        {
            _hmac = new HMACSHA256();
        }

        private byte[] KeyedHash(byte[] key, byte[] message)
        {
            // The key is replaced before every hash, so Extract and Expand can use different keys
            // on the same instance.
            _hmac.Key = key;
            return _hmac.ComputeHash(message);
        }

        /// <param name="salt">salt value (a non-secret random value)</param>
        /// <param name="inputKeyMaterial">input keying material</param>
        public byte[] Extract(byte[] salt, byte[] inputKeyMaterial)
        {
            return KeyedHash(salt, inputKeyMaterial);
        }

        /// <param name="info">optional context and application specific information (can be a zero-length string)</param>
        public byte[] Expand(byte[] prk, byte[] info, int outputLength)
        {
            var T = new byte[0];
            var Tc = new byte[outputLength];
            var bytesRemaining = outputLength;
            var counter = 1;

            while (bytesRemaining > 0)
            {
                // Each block hashes the previous block, then info, then a one-byte counter
                // starting at 1; for the first block the previous block is empty.
                var t = new byte[T.Length + info.Length + 1];
                Array.Copy(T, 0, t, 0, T.Length);
                Array.Copy(info, 0, t, T.Length, info.Length);
                t[t.Length - 1] = (byte)counter;

                T = KeyedHash(prk, t);
                // Only the bytes still needed are copied. Example: an outputLength of 40 takes two
                // 32-byte blocks, of which the second contributes 8 bytes; bytesRemaining then
                // drops to -8 and the loop ends.
                Array.Copy(T, 0, Tc, outputLength - bytesRemaining, Math.Min(T.Length, bytesRemaining));

                bytesRemaining -= T.Length;
                counter++;
            }

            return Tc;
        }

        public byte[] DeriveKey(byte[] salt, byte[] inputKeyMaterial, byte[] info, int outputLength)
        {
            var prk = Extract(salt, inputKeyMaterial);

            return Expand(prk, info, outputLength);
        }

        public void Dispose()
        {
            _hmac?.Dispose();
        }
    }
}
