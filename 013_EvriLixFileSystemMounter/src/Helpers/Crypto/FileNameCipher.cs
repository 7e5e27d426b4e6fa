/*
 * Encrypts and decrypts file names with an Eme instance derived from the volume key and a fixed
 * info string. Encryption takes the padded UTF-8 bytes of a PaddedString, transforms them with the
 * caller's IV and returns Base64Url text. Decryption checks the alphabet, decodes, transforms back
 * and rebuilds the PaddedString. Both directions return null rather than throwing when any step
 * fails.
 */
using System;
using System.Text.RegularExpressions;

namespace EvriLix.FileSystem.Mounter.Helpers.Crypto
{
    public class FileNameCipher : IDisposable
    {
        private const string EVRILIX_HKDF_INFO = "0$MA5zk> EME filename";
        private readonly byte[] _volumeKey;
        private readonly Eme _eme;

        /// <summary>
        /// Matches Padding.BLOCK_SIZE, the multiple to which the padded name bytes are sized.
        /// </summary>
        public int BlockSize => 16;

        public FileNameCipher(byte[] volumeKey)
        {
            _volumeKey = volumeKey;
            _eme = Eme.HkdfDerive(volumeKey, EVRILIX_HKDF_INFO);
        }

        public void Dispose()
        {
            _eme?.Dispose();
        }

        public string EncryptFileName(PaddedString fileName, byte[] iv)
        {
            try
            {
                var ptDataBytes = fileName.Bytes;

                var encryptedFileName = _eme.Transform(iv, ptDataBytes, EmeDirection.Encrypt);

                // A null transform result is passed on as null instead of being encoded.
                return encryptedFileName != null ? Base64UrlEncode(encryptedFileName) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public PaddedString DecryptFileName(string fileName, byte[] iv)
        {
            try
            {
                // Text with characters outside the Base64Url alphabet is rejected before decoding,
                // so it gives null rather than an exception.
                if (!IsBase64UrlString(fileName))
                {
                    return null;
                }

                var ctDataBytes = Base64UrlDecode(fileName);

                var decryptedFileName = _eme.Transform(iv, ctDataBytes, EmeDirection.Decrypt);

                // The PaddedString constructor throws on a length that is not a multiple of 16 or
                // on bad padding; the catch turns this into null.
                return decryptedFileName != null ? new PaddedString(decryptedFileName) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string Base64UrlEncode(byte[] data)
        {
            return EvriLix.SystemBase.Converters.Base64Url.Encode(data);
        }

        private static byte[] Base64UrlDecode(string data)
        {
            return EvriLix.SystemBase.Converters.Base64Url.Decode(data);
        }

        public static bool IsBase64UrlString(string s)
        {
            // Whitespace is trimmed only for this check; the caller's string is left as it was.
            s = s.Trim();

            return Regex.IsMatch(s, @"^[a-zA-Z0-9\-_]*$");
        }
    }
}
