using System;
using System.Security.Cryptography;

namespace EvriLix.Core.Keys
{
    /// <summary>
    /// Uses a cryptographically secure random number generator to create a new recovery key, which is a valid alphanumeric string.
    /// </summary>
    public static class RecoveryKeyGenerator
    {
        /// <summary>
        /// Returns ASCII bytes, not a string. Each position draws from 32 symbols with rejection
        /// sampling.
        /// </summary>
        public static byte[] GnerateAlphanumericString(int length = 25)
        {
            const string ALPHABET = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"; // Shortened to remove similar looking characters: I, i, l, 1, O, 0.
            const int BYTE_SIZE = 256;

            using (var generator = new RNGCryptoServiceProvider()) // Here we initialize our generator for the random BYTES
            {
                var bytes = new byte[length];
                byte[] oneByte = null;

                // This code addresses Modulo Bias: only byte values below the largest full multiple of the alphabet length are accepted,
                // so every character of the alphabet is equally likely
                int fullMultipleOfAlHabetLength = BYTE_SIZE - 1 - (BYTE_SIZE % ALPHABET.Length);

                // First fills the bytes array with the bytes we need from our provider. We can start with one random byte for each of the length positions we'll need to build our result string.
                generator.GetBytes(bytes);
                
                var result = new byte[length];

                for (var i = 0; i < length; i++)
                {
                    byte theByte = bytes[i];
                    // Values above the accepted range are discarded, and new byte values are fetched until one falls within it
                    while (theByte > fullMultipleOfAlHabetLength)
                    {
                        // The retry buffer is allocated only when a byte is rejected.
                        if (oneByte == null)
                        {
                            oneByte = new byte[1];
                        }

                        generator.GetBytes(oneByte);
                        theByte = oneByte[0];
                    }

                    // Once the BYTE value is in the accepted range, the modulo by the alphabet length picks the character for the final string without bias
                    result[i] = Convert.ToByte(ALPHABET[theByte % ALPHABET.Length]);
                }

                return result;
            }
        }
    }
}
