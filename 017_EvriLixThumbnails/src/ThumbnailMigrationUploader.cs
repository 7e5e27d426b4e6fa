/*
 * Moves a legacy thumbnail to the new scheme. It encrypts the image bytes under a freshly
 * generated key and nonce, attaches the ciphertext to the single prepared upload part, uploads
 * that part and completes the upload. The returned metadata carries the key, nonce (as IV), tag
 * and the uploaded object id, which later serves as the id ThumbnailDownloadService resolves.
 * Encryption must run before the upload because the part's buffer is set from its output.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Encryption;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using Melranex.SecureData;
using R3;
using System.Security.Cryptography;

namespace EvriLix.Thumbnails;

internal sealed class ThumbnailMigrationUploader : IThumbnailMigrationUploader
{
    private readonly ILogger<ThumbnailMigrationUploader> _logger;
    private readonly ICloudStorageService _cloudStorageService;
    private readonly ISodium _sodium;
    
    public ThumbnailMigrationUploader(
        ILogger<ThumbnailMigrationUploader> logger,
        ICloudStorageService cloudStorageService,
        ISodium sodium)
    {
        _cloudStorageService = cloudStorageService;
        _logger = logger;
        _sodium = sodium;
    }
    
    /// <inheritdoc />
    public async Task<ThumbnailMetadata> UploadThumbnail(
        LegacyFileThumbnail thumbnail,
        FileUploadUrls uploadUrl,
        Guid lockerId,
        CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("Re-encrypting a thumbnail for file `{FileId}", thumbnail.FileId);
        
        // A new key and nonce are generated for each thumbnail, so no two thumbnails share them.
        var (tag, key, iv, encryptedData) = await EncryptThumbnail(
            thumbnail.ImageBytes,
            cancellationToken);
        
        _logger.LogDebug("Thumbnail for file `{FileId}` was re-encrypted.", thumbnail.FileId);
        
        // Single throws unless the upload has exactly one part; UploadThumbnailImpl picks the same
        // part object, so the buffer set here is what gets uploaded.
        var uploadPart = uploadUrl.FileParts.Single();
        uploadPart.EncryptedBuffer = encryptedData;

        var thumbnailUrl = await UploadThumbnailImpl(
            uploadUrl,
            lockerId,
            cancellationToken);

        _logger.LogDebug("Thumbnail for file `{FileId}` was uploaded.", thumbnail.FileId);
        
        return new ThumbnailMetadata
        {
            IV = iv,
            Key = key,
            Tag = tag,
            Url = thumbnailUrl,
        };
    }

    private async Task<(byte[] Tag, byte[] Key, byte[] IV, byte[] EncryptedData)> EncryptThumbnail(
        byte[] data,
        CancellationToken cancellationToken)
    {
        var nonce = _sodium.GenerateNonce();
        using var key = _sodium.GenerateKey();
        using var keyBuffer = key.GetSecureByteArray(true);
        // The clone copies the key bytes out of the buffer that is disposed when this method ends,
        // so the returned key stays usable afterwards.
        var secret = (byte[])keyBuffer.Buffer.Clone();

        await using var inputStream = new MemoryStream(data);
        await using var outputStream = new MemoryStream();
        // In Read mode the encryptor pulls plaintext from inputStream as CopyToAsync reads it.
        await using var encryptor = OpenSslAesStream.GetEncryptor(inputStream, CryptoStreamMode.Read, secret, nonce);
        await encryptor.CopyToAsync(outputStream, cancellationToken);

        // The tag is read only after the copy has pushed the whole input through the encryptor.
        var tag = encryptor.Tag;
        return (tag, secret, nonce, outputStream.ToArray());
    }
    
    private async Task<Guid> UploadThumbnailImpl(
        FileUploadUrls url,
        Guid lockerId,
        CancellationToken cancellationToken)
    {
        var chunk = url.FileParts.Single();

        // The Subject is never subscribed to, so upload progress is discarded.
        var eTag = await _cloudStorageService.UploadPart(
            chunk,
            new Subject<long>().AsObserver(),
            cancellationToken: cancellationToken);
        // A blank eTag stops the migration before the upload is completed.
        if (string.IsNullOrWhiteSpace(eTag))
        {
            throw new MissingETagException(1);
        }
        
        // The eTag is stored on the chunk so CompleteUpload receives it inside FileChunks.
        chunk.ETag = eTag;
        
        var uploadToComplete = new UploadToComplete
        {
            UploadId = url.UploadId,
            FileChunks = [chunk],
            LockerId = lockerId
        };

        var fileInformation = await _cloudStorageService.CompleteUpload(uploadToComplete, cancellationToken);

        return fileInformation.UploadedObjectId;
    }
}
