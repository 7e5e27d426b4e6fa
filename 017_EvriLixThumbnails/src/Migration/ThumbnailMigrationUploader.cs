/*
 * Re-encrypts one legacy thumbnail with a fresh key and nonce and uploads it as a single-part
 * file. It returns the key, IV, tag and uploaded object id as the thumbnail's new metadata.
 */
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;
using EvriLix.Encryption.OpenSsl;
using EvriLix.Shared.Contracts.CloudStorage;
using EvriLix.Shared.Contracts.Crypto;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.Thumbnails.Contracts;
using R3;

namespace EvriLix.Thumbnails.Migration;

internal sealed class ThumbnailMigrationUploader : IThumbnailMigrationUploader
{
    private readonly ILogger<ThumbnailMigrationUploader> _logger;
    private readonly ICloudStorageService _cloudStorageService;
    private readonly ISodium _sodium;

    public ThumbnailMigrationUploader(ILogger<ThumbnailMigrationUploader> logger, ICloudStorageService cloudStorageService, ISodium sodium)
    {
        _cloudStorageService = cloudStorageService;
        _logger = logger;
        _sodium = sodium;
    }

    public async Task<ThumbnailMetadata> UploadThumbnail(LegacyFileThumbnail thumbnail, FileUploadUrls uploadUrl, Guid lockerId, CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("Re-encrypting a thumbnail for file `{FileId}", thumbnail.FileId);

        var (tag, key, iv, encryptedThumbnail) = await EncryptThumbnail(thumbnail.ImageBytes, cancellationToken);

        _logger.LogDebug("Thumbnail for file `{FileId}` was re-encrypted.", thumbnail.FileId);

        // The upload URLs must hold exactly one part; Single throws otherwise.
        var chunk = uploadUrl.FileParts.Single();

        // The ciphertext is placed on the same part object that UploadThumbnailImpl then sends, so
        // this assignment must come before that call.
        chunk.EncryptedBuffer = encryptedThumbnail;

        var url = await UploadThumbnailImpl(uploadUrl, lockerId, cancellationToken);

        _logger.LogDebug("Thumbnail for file `{FileId}` was uploaded.", thumbnail.FileId);

        // The nonce from encryption is stored as the IV, and the uploaded object id serves as the
        // URL.
        return new ThumbnailMetadata
        {
            IV = iv,
            Key = key,
            Tag = tag,
            Url = url,
        };
    }

    private async Task<(byte[] tag, byte[] key, byte[] nonce, byte[] result)> EncryptThumbnail(byte[] data, CancellationToken cancellationToken)
    {
        var nonce = _sodium.GenerateNonce();

        using var secretValue = _sodium.GenerateKey();
        // makeUnreadable tells the secure buffer to make its contents unreadable.
        using var secretBytes = secretValue.GetSecureByteArray(makeUnreadable: true);

        // Cloned because the secure buffers are disposed when this method returns, while the key
        // must be returned and stored in the metadata.
        var secret = (byte[])secretBytes.Buffer.Clone();

        using var inputStream = new MemoryStream(data);
        using var outputStream = new MemoryStream();
        // In Read mode, reading from the encryptor yields ciphertext of the input, which
        // CopyToAsync writes to the output.
        await using var encryptor = OpenSslAesStream.GetEncryptor(inputStream, CryptoStreamMode.Read, secret, nonce);
        await encryptor.CopyToAsync(outputStream, cancellationToken);

        // Read after the copy so that the whole input has passed through the encryptor.
        var tag = encryptor.Tag;

        return (tag, secret, nonce, outputStream.ToArray());
    }

    private async Task<Guid> UploadThumbnailImpl(FileUploadUrls url, Guid lockerId, CancellationToken cancellationToken)
    {
        var chunk = url.FileParts.Single();

        // A new, unobserved subject is passed as the progress observer, so progress reports go
        // nowhere.
        var eTag = await _cloudStorageService.UploadPart(chunk, new Subject<long>().AsObserver(), cancellationToken);

        // Completing an upload needs the part's ETag, so a blank one fails the upload here before
        // completion is attempted.
        if (string.IsNullOrWhiteSpace(eTag))
        {
            throw new MissingETagException(1);
        }

        chunk.ETag = eTag;

        var uploadToComplete = new UploadToComplete
        {
            UploadId = url.UploadId,
            FileChunks = [chunk],
            LockerId = lockerId,
        };

        // Completes the multipart upload with the single tagged part. The returned object id
        // becomes the thumbnail's reference.
        var result = await _cloudStorageService.CompleteUpload(uploadToComplete, cancellationToken);

        return result.UploadedObjectId;
    }
}
