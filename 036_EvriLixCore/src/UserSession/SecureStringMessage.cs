/*
 * Moves a SecureString across an RpcSession as an encrypted message. FromSecureString encrypts the
 * string's UTF-16 bytes through the session and keeps IV and payload as Base64 text for JSON;
 * GetSecureValue reverses this with session.DecryptRequest, converts to UTF-8 and hands the bytes
 * to SecureValue. Plaintext buffers are zeroed as each step ends.
 */
namespace EvriLix.Core.UserSession
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Cryptography;
    using System.Text;
    using Google.Protobuf;
    using Newtonsoft.Json;
    using Melranex.Communication.Ipc.Core;
    using Melranex.Communication.Ipc.Grpc;
    using Melranex.SecureData;


    public class SecureStringMessage
    {
        [JsonConstructor]
        public SecureStringMessage(string iv, string payload)
        {
            Iv = iv;
            Payload = payload;
        }

        public string Iv { get; }

        public string Payload { get; }


        public static SecureStringMessage FromSecureString(SecureString message, RpcSession session)
        {
            return Encrypt(message, session);
        }

        /// <summary>
        /// Needs a session that can undo the EncryptRequest applied in Encrypt; both temporary
        /// arrays are zeroed in the finally even if decryption or SecureValue creation throws.
        /// </summary>
        public SecureValue GetSecureValue(RpcSession session)
        {
            EncryptedRequest encryptedRequest = new()
            {
                Iv = ByteString.FromBase64(Iv),
                Payload = ByteString.FromBase64(Payload),
            };

            byte[] decryptedPassword = default;
            byte[] rawPassword = default;

            try
            {
                decryptedPassword = session.DecryptRequest(encryptedRequest);
                // Example: "ab" arrives as the four UTF-16LE bytes 61 00 62 00 and leaves as the
                // two UTF-8 bytes 61 62.
                rawPassword = Encoding.Convert(Encoding.Unicode, Encoding.UTF8, decryptedPassword);
                return SecureValue.Create(rawPassword, DataProtectionScope.CurrentUser);
            }
            finally
            {
                if (decryptedPassword != null)
                    SecureByteArray.Zero(decryptedPassword);

                if (rawPassword != null)
                    SecureByteArray.Zero(rawPassword);
            }
        }

        private static SecureStringMessage Encrypt(SecureString message, RpcSession session)
        {
            // Two bytes per UTF-16 char, so 5 characters give 10 bytes.
            int length = message.Length * sizeof(char);

            using (var bytes = new SecureByteArray(length, false))
            {
                IntPtr decryptionPtr = IntPtr.Zero;
                try
                {
                    // Copies the string into unmanaged memory as UTF-16; the finally zeroes and
                    // frees that copy even if Marshal.Copy fails.
                    decryptionPtr = Marshal.SecureStringToGlobalAllocUnicode(message);
                    Marshal.Copy(decryptionPtr, bytes.Buffer, 0, length);
                }
                finally
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(decryptionPtr);

                    decryptionPtr = IntPtr.Zero;
                }

                // Encryption runs inside the using block, so the buffer is still alive here and is
                // disposed right after the message is built.
                EncryptedRequest encrypted = session.EncryptRequest(bytes.Buffer);

                return new SecureStringMessage(encrypted.Iv.ToBase64(), encrypted.Payload.ToBase64());
            }
        }
    }
}
