/*
 * Encrypts an upload's source stream chunk by chunk with a freshly generated key and nonce,
 * yielding each encrypted chunk with its job. The key and nonce are stored on the job, and the
 * change is signalled, before any data is read. Each chunk then takes up to 10 MiB of ciphertext
 * from an OpenSSL AES stream into one shared buffer. The tag is saved on the job before the last
 * chunk is yielded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using EvriLix.Encryption.OpenSsl;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Contracts.Crypto;
using EvriLix.Shared.Data;
using Melranex.SecureData;

namespace EvriLix.JobsModule.Services.Upload
{
    public class FileEncryptor : IFileEncryptor
    {
        /// <summary>
        /// 10 × 1024 × 1024 bytes, so each chunk holds at most 10 MiB of ciphertext.
        /// </summary>
        private const int ChunkSize = 10485760;

        private readonly ISodium _sodium;
        /// <summary>
        /// Reused for every chunk, so GetEncryptedBuffer must copy the bytes out before the next
        /// read overwrites them.
        /// </summary>
        private readonly byte[] _readBuffer = new byte[ChunkSize];

        public FileEncryptor(ISodium sodium)
        {
            _sodium = sodium;
        }

        public async IAsyncEnumerable<(FileChunk, UploadJob)> EncryptFile(
            UploadJob uploadJob,
            Stream stream,
            [EnumeratorCancellation] CancellationToken cancellationToken
        )
        {
            var sourceNonce = _sodium.GenerateNonce();
            var sourceKey = _sodium.GenerateKey();

            using (SecureValue keyHandle = sourceKey) // For the life of the encryption we don't want this key to be released from memory
            using (SecureByteArray secureKeyArray = keyHandle.GetSecureByteArray(true))
            {
                // A separate copy of the key bytes is kept for the job and the AES stream, apart
                // from the secure array's buffer.
                byte[] key = (byte[])secureKeyArray.Buffer.Clone();

                uploadJob.Nonce = sourceNonce;
                uploadJob.Secret = key;
                uploadJob.NotifyChange();

                FileChunk? nextItem = null;
                await using OpenSslAesStream opensslStream = OpenSslAesStream.GetEncryptor(stream, CryptoStreamMode.Read, key, sourceNonce);

                for (int i = 0; i < uploadJob.ChunksToUpload.Length; i++)
                {
                    // Fills the buffer unless the stream ends first, so only the last chunk may be
                    // short: a 25 MiB file split into three chunks reads 10, 10 and 5 MiB.
                    int chunkBytesRead = await opensslStream.ReadAtLeastAsync(_readBuffer, ChunkSize, throwOnEndOfStream: false, cancellationToken);

                    // An empty file (Size 0) is allowed through, so its chunk gets an empty
                    // buffer.
                    if (chunkBytesRead == 0 && uploadJob.Size != 0)
                    {
                        throw new FileEncryptionException($"Failed reading file chunk: chunk no.: {uploadJob.ChunksToUpload[i].PartNumber}, upload id: {uploadJob.UploadId}");
                    }

                    nextItem = uploadJob.ChunksToUpload[i];
                    nextItem.EncryptedBuffer = GetEncryptedBuffer(chunkBytesRead, _readBuffer);

                    if (i != uploadJob.ChunksToUpload.Length - 1)
                    {
                        yield return (nextItem, uploadJob);
                        continue;
                    }

                    // The final block must be computed before the Tag property can be read,
                    // so the last chunk is only returned after that.
                    await opensslStream.ReadAsync(_readBuffer, cancellationToken);
                    uploadJob.Tag = opensslStream.Tag;
                    uploadJob.NotifyChange();
                    yield return (nextItem, uploadJob);

                    nextItem = null;
                }
            }
        }

        /// <summary>
        /// Trims the copy to the bytes actually read; a bytesRead of 0 gives an empty array.
        /// </summary>
        private static byte[] GetEncryptedBuffer(int bytesRead, byte[] readBuffer)
        {
            var encryptedBuffer = new byte[bytesRead];
            Array.Copy(readBuffer, encryptedBuffer, bytesRead);
            return encryptedBuffer;
        }
    }
}
