/*
 * Fetches a locker's encrypted thumbnails blob, decrypts it with the key, IV and tag from its
 * metadata, and deserializes it into legacy thumbnail records. It first asks cloud storage for a
 * download URL, then streams the blob through an AES decryptor into memory. A successful,
 * non-empty result is stored in the shared cache under the locker id.
 */
using System.Net;
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;
using EvriLix.Encryption;
using EvriLix.Shared;
using EvriLix.Shared.Data;
using EvriLix.Shared.Contracts;
using ProtoBuf;

namespace EvriLix.Thumbnails;

internal sealed class ThumbnailBlobDownloader : IThumbnailBlobDownloader
{
    private readonly ICloudStorageService _cloudStorageService;
    private readonly ILogger<ThumbnailBlobDownloader> _logger;
    private readonly IThumbnailBlobCache _thumbnailBlobCache;
    private readonly DefaultHttpClient _httpClient;

    public ThumbnailBlobDownloader(
        ICloudStorageService cloudStorageService,
        DefaultHttpClient httpClient,
        ILogger<ThumbnailBlobDownloader> logger,
        IThumbnailBlobCache thumbnailBlobCache)
    {
        _cloudStorageService = cloudStorageService;
        _httpClient = httpClient;
        _logger = logger;
        _thumbnailBlobCache = thumbnailBlobCache;
    }

    public async Task<LegacyFileThumbnail[]> DownloadThumbnails(
        Guid lockerId,
        ThumbnailMetadata metadata,
        CancellationToken cancellationToken = default)
    {
        // Cleared first so a forbidden URL, an empty list or a failure further down leaves no
        // stale thumbnails for this locker.
        _thumbnailBlobCache.Remove(lockerId);

        string? blobUrl = null;
        try
        {
            // One path is sent, so only the first returned URL is used.
            blobUrl = (await _cloudStorageService.GetUrlsForFilesDownload([metadata.Url], cancellationToken))
                .First().Url;
        }
        catch (HttpRequestException e) when (e.StatusCode == HttpStatusCode.Forbidden)
        {
            _logger.LogWarning(
                e,
                "The thumbnails URL couldn't be fetched - either the user doesn't have the permissions to access it or the blob doesn't exist anymore.");
            // A 403 is treated as an empty list and is not cached; other HTTP errors propagate to
            // the caller.
            return [];
        }

        await using var downloadStream = await _httpClient.GetStreamAsync(blobUrl, cancellationToken);

        await using var cryptoStream = OpenSslAesStream.GetDecryptor(
            downloadStream,
            CryptoStreamMode.Read,
            metadata.Key,
            metadata.IV,
            metadata.Tag);

        // The whole decrypted blob is read into memory and rewound so the protobuf reader starts
        // from its first byte.
        await using var memoryStream = new MemoryStream();
        await cryptoStream.CopyToAsync(memoryStream, cancellationToken);
        memoryStream.Seek(0, SeekOrigin.Begin);
        var thumbnails = Serializer.Deserialize<PreviewList>(memoryStream);

        // A blob with no preview list gives an empty result and is not cached.
        if (thumbnails.FilePreviews == null)
        {
            return [];
        }

        var result = thumbnails.FilePreviews.Select(p => p.ToLegacyFileThumbnail()).ToArray();
        _thumbnailBlobCache.Add(lockerId, result);

        return result;
    }
}
