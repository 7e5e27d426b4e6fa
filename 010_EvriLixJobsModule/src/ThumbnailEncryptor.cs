/*
 * Creates a thumbnail for a file being uploaded and encrypts it with a fresh random key and nonce.
 * It stores the key, nonce, tag and ciphertext on the upload job's thumbnail data for the upload
 * step. Any error, cancellation included, is logged as a warning and leaves the job without a
 * thumbnail rather than failing it.
 */
using Microsoft.Extensions.Logging;

using EvriLix.Encryption;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

using Melranex.SecureData;

using System.Security.Cryptography;

namespace EvriLix.JobsModule;

internal class ThumbnailEncryptor(
    ISodium sodium,
    IThumbnailGenerator thumbnailGenerator,
    IExceptionHandler<ThumbnailEncryptor> exceptionHandler,
    ILogger<ThumbnailEncryptor> logger, 
    IPathHashConverter pathHashConverter) : IThumbnailEncryptor
{
    public async Task EncryptThumbnail(
        UploadJob uploadJob,
        CancellationToken cancellationToken = default)
    {
        try
        {
            logger.LogDebug("Generating a thumbnail for `{Path}`.", uploadJob.Path);
            var thumbnailData = await thumbnailGenerator.RetrieveThumbnail(uploadJob.Path);
            if (thumbnailData is null)
            {
                // Returning here leaves ThumbnailUploadData unset.
                logger.LogDebug("A file doesn't have a thumbnail.");
                return;
            }
            logger.LogDebug("Thumbnail for `{Path}` was successfully generated, encrypting it.", uploadJob.Path);
            var nonce = sodium.GenerateNonce();
            using var secretValue = sodium.GenerateKey();
            using var secretBytes = secretValue.GetSecureByteArray(true);

            // The key is copied into a plain array because the secure key objects are disposed
            // when the method ends, while this array is kept on the job.
            var secretArray = (byte[])secretBytes.Buffer.Clone();

            using var thumbnailStream = new MemoryStream(thumbnailData);
            using var outputStream = new MemoryStream();
            // In Read mode the stream encrypts as it is read, so copying it into outputStream
            // pulls the plaintext through and writes out the ciphertext.
            await using var encryptStreamAsync = OpenSslAesStream.GetEncryptor(
                inputStreamAsync: thumbnailStream,
                mode: CryptoStreamMode.Read,
                key: secretArray,
                iv: nonce
            );
            await encryptStreamAsync.CopyToAsync(outputStream, cancellationToken);
            // The tag is read only after the copy has consumed the whole thumbnail.
            var encryptionTag = encryptStreamAsync.Tag;
            uploadJob.ThumbnailUploadData.Key = secretArray;
            uploadJob.ThumbnailUploadData.IV = nonce;
            uploadJob.ThumbnailUploadData.Tag = encryptionTag;
            uploadJob.ThumbnailUploadData.SetEncryptedBuffer(outputStream.ToArray());
            logger.LogDebug("Thumbnail for `{Path}` successfully encrypted.", uploadJob.Path);
        }
        catch (Exception e)
        {
            var hashedPath = pathHashConverter.GetHashedPath(uploadJob.Path);
            exceptionHandler.HandleAsWarning(e,
                $"Thumbnail for `{hashedPath}` wasn't generated successfully. The file won't have a thumbnail.");
        }
    }
}
