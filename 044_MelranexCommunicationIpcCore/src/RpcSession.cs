using System;
using System.Security.Cryptography;
using Google.Protobuf;
using Melranex.Communication.Ipc.Grpc;

namespace Melranex.Communication.Ipc.Core
{
    /// <summary>
    /// A session between two processes: an AES key that both sides derive from an ECDH (P-256)
    /// exchange, named by a token. Payloads are encrypted with AES-CBC and a fresh IV each time.
    /// </summary>
    public class RpcSession
    {
        private readonly byte[] _key;

        public RpcSession(ByteString token, byte[] publicKey, byte[] key)
        {
            Token = token;
            PublicKey = publicKey;
            _key = key;
        }

        /// <summary>
        /// The session's token, sent with each encrypted message.
        /// </summary>
        public ByteString Token { get; }

        /// <summary>
        /// This side's public key, which the other side needs to derive the same key.
        /// </summary>
        public byte[] PublicKey { get; }

        /// <summary>
        /// Derives the shared key from this side's ECDH key and the other side's public key
        /// (SubjectPublicKeyInfo bytes).
        /// </summary>
        public static RpcSession Create(ECDiffieHellman ownKey, byte[] peerPublicKey, ByteString token)
        {
            using (var peer = ECDiffieHellman.Create())
            {
                peer.ImportSubjectPublicKeyInfo(peerPublicKey, out _);
                return new RpcSession(token, ownKey.ExportSubjectPublicKeyInfo(),
                    ownKey.DeriveKeyFromHash(peer.PublicKey, HashAlgorithmName.SHA256));
            }
        }

        public bool EncryptData(byte[] data, out byte[] iv, out byte[] encrypted)
        {
            try
            {
                using (var aes = Aes.Create())
                {
                    aes.Key = _key;
                    iv = aes.IV;
                    encrypted = aes.EncryptCbc(data, iv);
                    return true;
                }
            }
            catch (CryptographicException)
            {
                iv = null;
                encrypted = null;
                return false;
            }
        }

        public bool DecryptData(byte[] data, byte[] iv, out byte[] decrypted)
        {
            try
            {
                using (var aes = Aes.Create())
                {
                    aes.Key = _key;
                    decrypted = aes.DecryptCbc(data, iv);
                    return true;
                }
            }
            catch (CryptographicException)
            {
                decrypted = null;
                return false;
            }
        }

        public EncryptedRequest EncryptRequest(byte[] data)
        {
            if (!EncryptData(data, out var iv, out var encrypted))
            {
                throw new CryptographicException("Unable to encrypt the request with the session key.");
            }

            return new EncryptedRequest
            {
                SessionToken = Token,
                Iv = ByteString.CopyFrom(iv),
                Payload = ByteString.CopyFrom(encrypted),
            };
        }

        public byte[] DecryptRequest(EncryptedRequest request)
        {
            if (!DecryptData(request.Payload.ToByteArray(), request.Iv.ToByteArray(), out var decrypted))
            {
                throw new CryptographicException("Unable to decrypt the request with the session key.");
            }

            return decrypted;
        }
    }
}
