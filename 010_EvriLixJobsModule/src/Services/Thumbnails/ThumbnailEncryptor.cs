/*
 * Produces an encrypted thumbnail for an upload job and stores the result on the job's thumbnail
 * upload data. The generator supplies raw bytes for the job's path. A fresh nonce and key from the
 * sodium service feed an OpenSSL AES encryptor that reads those bytes. The ciphertext, key, nonce
 * and tag are then written back to the job. Failures are reported as warnings with the path
 * hashed, so the upload goes on without a thumbnail.
 */
namespace EvriLix.JobsModule.Services.Thumbnails;

using Microsoft.Extensions.Logging;
using EvriLix.Encryption.OpenSsl;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Crypto;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileSystem;
using Melranex.SecureData;

internal class ThumbnailEncryptor : IThumbnailEncryptor
{
	private readonly ISodium _sodium;
	private readonly IThumbnailGenerator _thumbnailGenerator;
	private readonly IExceptionHandler<ThumbnailEncryptor> _exceptionHandler;
	private readonly ILogger<ThumbnailEncryptor> _logger;
	private readonly IPathHashConverter _pathHashConverter;

	public ThumbnailEncryptor(
		ISodium sodium,
		IThumbnailGenerator thumbnailGenerator,
		IExceptionHandler<ThumbnailEncryptor> exceptionHandler,
		ILogger<ThumbnailEncryptor> logger,
		IPathHashConverter pathHashConverter)
	{
		this._sodium = sodium;
		this._thumbnailGenerator = thumbnailGenerator;
		this._exceptionHandler = exceptionHandler;
		this._logger = logger;
		this._pathHashConverter = pathHashConverter;
	}

	public async Task EncryptThumbnail(UploadJob uploadJob, CancellationToken cancellationToken = default)
	{
		try
		{
			this._logger.LogDebug("Generating a thumbnail for `{Path}`.", uploadJob.Path);
			byte[]? rawThumbnail = await this._thumbnailGenerator.RetrieveThumbnail(uploadJob.Path);

			// A null result means the file has no thumbnail, and the job's thumbnail data is left
			// unchanged.
			if (rawThumbnail == null)
			{
				this._logger.LogDebug("A file doesn't have a thumbnail.");
				return;
			}

			this._logger.LogDebug("Thumbnail for `{Path}` was successfully generated, encrypting it.", uploadJob.Path);
			byte[] iv = this._sodium.GenerateNonce();
			using SecureValue secretValue = this._sodium.GenerateKey();
			using SecureByteArray secretBytes = secretValue.GetSecureByteArray(true);
			// The plain byte copy outlives the using-scoped secure array: it is passed to the
			// encryptor and later kept on the job as the thumbnail key.
			byte[] secretBytesCopy = (byte[])secretBytes.Buffer.Clone();
			using MemoryStream sourceStream = new(rawThumbnail);
			using MemoryStream encryptedFileContentStream = new();
			await using OpenSslAesStream encryptionStream = OpenSslAesStream.GetEncryptor(
				sourceStream,
				System.Security.Cryptography.CryptoStreamMode.Read,
				secretBytesCopy,
				iv);

			// The encryptor is opened in read mode, so copying from it pulls the raw bytes through
			// encryption. The tag is read only after this full pass.
			await encryptionStream.CopyToAsync(encryptedFileContentStream, cancellationToken);

			byte[] tag = encryptionStream.Tag;

			// All four values are set together only on success, so a failure earlier leaves none
			// of them on the job.
			uploadJob.ThumbnailUploadData.Key = secretBytesCopy;
			uploadJob.ThumbnailUploadData.IV = iv;
			uploadJob.ThumbnailUploadData.Tag = tag;
			uploadJob.ThumbnailUploadData.SetEncryptedBuffer(encryptedFileContentStream.ToArray());
			this._logger.LogDebug("Thumbnail for `{Path}` successfully encrypted.", uploadJob.Path);
		}
		catch (Exception ex)
		{
			// Only the hashed path appears in the message. The exception is handled as a warning
			// and not rethrown.
			string path = this._pathHashConverter.GetHashedPath(uploadJob.Path);
			this._exceptionHandler.HandleAsWarning(ex, $"Thumbnail for `{path}` wasn't generated successfully. The file won't have a thumbnail.");
		}
	}
}
