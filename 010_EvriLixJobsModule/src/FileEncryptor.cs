/*
 * Encrypts an upload's source stream and yields each encrypted chunk with its job as soon as it is
 * read. A new key and nonce are generated on each call and stored on the job before any reading
 * starts. The authentication tag is stored only after the final chunk, so only the last yielded
 * item carries it. One 10 MiB buffer is reused for all reads, so an instance should run one
 * enumeration at a time.
 */
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

using EvriLix.Encryption;
using EvriLix.Shared.Data;
using EvriLix.Shared.Contracts;

using Melranex.SecureData;

namespace EvriLix.JobsModule
{
	public class FileEncryptor : IFileEncryptor
	{
		private readonly ISodium _sodium;
		/// <summary>
		/// Every read overwrites this buffer, which is why each chunk's bytes are copied into their
		/// own array before the next read.
		/// </summary>
		private readonly byte[] _readBuffer = new byte[10 * 1024 * 1024];

		public FileEncryptor(ISodium sodium)
		{
			_sodium = sodium;
		}

		public async IAsyncEnumerable<(FileChunk encryptedChunk, UploadJob uploadJob)> EncryptFile(UploadJob uploadJob, Stream stream, [EnumeratorCancellation] CancellationToken cancellationToken)
		{
			var nonce = _sodium.GenerateNonce();
			await using (var secureKey = _sodium.GenerateKey())
			await using (var secureKeyArray = secureKey.GetSecureByteArray())
			{
				// A plain copy that the job keeps after the secure array is disposed at the end of
				// this block.
				var key = (byte[])secureKeyArray.Buffer.Clone();
				uploadJob.Nonce = nonce;
				uploadJob.Secret = key;
				uploadJob.NotifyChange();

				var encStream = OpenSslAesStream.GetEncryptor(stream, CryptoStreamMode.Read, key: key, iv: nonce);
				try
				{
					for (var i = 0; i < uploadJob.ChunksToUpload.Length; ++i)
					{
						// Asks for a full 10 MiB. Fewer bytes come back only when the stream ends:
						// 25 MiB of output over three chunks reads 10, 10 and 5 MiB.
						int bytesRead = await encStream.ReadAtLeastAsync(_readBuffer, 10 * 1024 * 1024, throwOnEndOfStream: false, cancellationToken: cancellationToken);
						// An empty read is an error only for a non-empty file. A zero-size job
						// gets an empty chunk instead.
						if (bytesRead == 0 && uploadJob.Size > 0)
						{
							throw new FileEncryptionException($"Failed reading file chunk: chunk no.: {uploadJob.ChunksToUpload[i].PartNumber}, upload id: {uploadJob.UploadId}");
						}

						var chunk = uploadJob.ChunksToUpload[i];
						chunk.EncryptedBuffer = GetEncryptedBuffer(bytesRead, _readBuffer);
						if (i != uploadJob.ChunksToUpload.Length - 1)
						{
							yield return (chunk, uploadJob);
							continue;
						}

						// This will work only when we encounter the last chunk
						// and trigger the mac request at the end and once it is received
						// proceed to uploading.
						await encStream.ReadAsync(_readBuffer, cancellationToken);
						uploadJob.Tag = encStream.Tag;
						uploadJob.NotifyChange();
						yield return (chunk, uploadJob);
					}
				}
				finally
				{
					// Stream has to be disposed asynchronously to finalize the mac request.
					await encStream.DisposeAsync();
				}
			}
		}

		private static byte[] GetEncryptedBuffer(int bytesRead, byte[] readBuffer)
		{
			byte[] encryptedBuffer = new byte[bytesRead];
			Array.Copy(readBuffer, encryptedBuffer, bytesRead);
			return encryptedBuffer;
		}
	}
}
