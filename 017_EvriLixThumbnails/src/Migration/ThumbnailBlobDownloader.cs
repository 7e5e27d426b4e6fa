/*
 * Fetches a locker's old thumbnails blob, decrypts it and decodes it into legacy thumbnails. It
 * also caches the result per locker.
 */
using System.Net;
using Microsoft.Extensions.Logging;
using EvriLix.Encryption.OpenSsl;
using EvriLix.Shared.Contracts.CloudStorage;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using EvriLix.Thumbnails.Contracts;
using EvriLix.Thumbnails.Protos;
using ProtoBuf;

namespace EvriLix.Thumbnails.Migration;

internal sealed class ThumbnailBlobDownloader : IThumbnailBlobDownloader
{
    private readonly ICloudStorageService _cloudStorageService;
    private readonly ILogger<ThumbnailBlobDownloader> _logger;
    private readonly IThumbnailBlobCache _thumbnailBlobCache;

    private readonly DefaultHttpClient _httpClient;

    public ThumbnailBlobDownloader(ICloudStorageService cloudStorageService, DefaultHttpClient httpClient, ILogger<ThumbnailBlobDownloader> logger, IThumbnailBlobCache thumbnailBlobCache)
    {
        _cloudStorageService = cloudStorageService;
        _httpClient = httpClient;
        _logger = logger;
        _thumbnailBlobCache = thumbnailBlobCache;
    }

    public async Task<LegacyFileThumbnail[]> DownloadThumbnails(Guid lockerId, ThumbnailMetadata metadata, CancellationToken cancellationToken = default)
    {
        // Cleared first, so a forbidden, empty or failed download leaves no stale cached entry for
        // this locker.
        _thumbnailBlobCache.Remove(lockerId);

        string url;
        try
        {
            var urlDownloads = await _cloudStorageService.GetUrlsForFilesDownload([metadata.Url], cancellationToken);
            // One URL is requested, so the first result is used. An empty result makes First
            // throw.
            url = urlDownloads.First().Url;
        }
        catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.Forbidden)
        {
            _logger.LogWarning(ex, "The thumbnails URL couldn't be fetched - either the user doesn't have the permissions to access it or the blob doesn't exist anymore.");
            // A missing or inaccessible blob is treated as having no thumbnails, not as a failure.
            return Array.Empty<LegacyFileThumbnail>();
        }

        await using var downloadStream = await _httpClient.GetStreamAsync(url, cancellationToken);

        // Decrypts with the key, IV and tag stored in the locker's metadata. The tag lets the
        // stream check that the content was not altered.
        await using var cryptoStream = OpenSslAesStream.GetDecryptor(downloadStream, System.Security.Cryptography.CryptoStreamMode.Read, metadata.Key, metadata.IV, metadata.Tag);
        await using var memoryStream = new MemoryStream();
        // The decrypted bytes are buffered and the position is rewound so protobuf reads the whole
        // message from the start.
        await cryptoStream.CopyToAsync(memoryStream, cancellationToken);
        memoryStream.Seek(0, SeekOrigin.Begin);

        var list = Serializer.Deserialize<PreviewList>(memoryStream);

        // A blob with no previews gives an empty array and is not cached.
        if (list.FilePreviews == null)
        {
            return Array.Empty<LegacyFileThumbnail>();
        }

        var thumbnails = list.FilePreviews.Select(p => Mapper.ToLegacyFileThumbnail(p)).ToArray();

        _thumbnailBlobCache.Add(lockerId, thumbnails);

        return thumbnails;
    }
}
