using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.CloudStorage;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data;
using EvriLix.Thumbnails.Contracts;

namespace EvriLix.Thumbnails.Migration;

/// <summary>
/// Each locker may have thumbnails cached, orphaned, or never generated.
///
/// If thumbnails are cached then we find thumbnails corresponding to the current files, and prepare them for uploading.
///
/// If the number of found thumbnails is zero, then we know the cache is out-of-sync with current locker. A possible
/// explanation is that the locker filenames were encrypted previously by another client. This means the thumbnails have different encrypted file ids,
/// compared to the current locker files. We'll want to redownload thumbnails.
///
/// If no thumbnails are cached, then download them.
/// </summary>
internal sealed class ThumbnailUploadPreparer : IThumbnailUploadPreparer
{
    private readonly IThumbnailBlobCache _thumbnailBlobCache;
    private readonly IThumbnailBlobDownloader _thumbnailBlobDownloader;
    private readonly ICloudStorageService _cloudStorageService;
    private readonly ILogger<ThumbnailUploadPreparer> _logger;

    public ThumbnailUploadPreparer(
        IThumbnailBlobCache thumbnailBlobCache,
        IThumbnailBlobDownloader thumbnailBlobDownloader,
        ICloudStorageService cloudStorageService,
        ILogger<ThumbnailUploadPreparer> logger
    )
    {
        _thumbnailBlobCache = thumbnailBlobCache;
        _thumbnailBlobDownloader = thumbnailBlobDownloader;
        _cloudStorageService = cloudStorageService;
        _logger = logger;
    }

    public async Task<(LegacyFileThumbnail Thumbnail, FileUploadUrls Url)[]> GetThumbnailsToMigrate(
        Locker locker,
        CancellationToken cancellationToken
    )
    {
        // ThumbnailsMetadata is required because both download paths pass it to the downloader; a
        // locker without it throws before anything is read.
        ArgumentNullException.ThrowIfNull(locker.ThumbnailsMetadata);
        // Only plain files with no ThumbnailMetadata yet are candidates, so files already migrated
        // are never uploaded again.
        var fileIds = locker
            .Files.Where(f => f is { Type: LockerItemType.File, ThumbnailMetadata: null })
            .Select(f => f.Id)
            .ToArray();

        LegacyFileThumbnail[] thumbnailsToBeMigrated;
        if (_thumbnailBlobCache.TryGetThumbnailsForLocker(locker.Id, out var cachedThumbnails))
        {
            _logger.LogInformation("Found cached thumbnails for locker `{LockerId}`.", locker.Id);
            // IntersectBy keeps the first cached thumbnail per FileId that matches a candidate
            // file; duplicate ids in the cache collapse to one.
            thumbnailsToBeMigrated = cachedThumbnails
                .IntersectBy(fileIds, i => i.FileId)
                .ToArray();

            // A cache hit with zero matches means the cached file ids no longer line up with this
            // locker, so the cache is ignored and thumbnails are fetched again.
            if (thumbnailsToBeMigrated.Length == 0)
            {
                _logger.LogInformation(
                    "The cache and file tree are out-of-sync. Re-downloading thumbnails for locker `{LockerId}`",
                    locker.Id
                );
                // Handle case where we've got cached thumbnails to different files.
                var downloadedThumbnails = await _thumbnailBlobDownloader.DownloadThumbnails(
                    locker.Id,
                    locker.ThumbnailsMetadata,
                    CancellationToken.None
                ); // cancellation handled internally
                thumbnailsToBeMigrated = downloadedThumbnails
                    .IntersectBy(fileIds, i => i.FileId)
                    .ToArray();
            }
        }
        else
        {
            _logger.LogInformation("Downloading thumbnails for locker `{LockerId}`", locker.Id);
            var downloadedThumbnails = await _thumbnailBlobDownloader.DownloadThumbnails(
                locker.Id,
                locker.ThumbnailsMetadata,
                CancellationToken.None
            ); // cancellation handled internally
            thumbnailsToBeMigrated = downloadedThumbnails
                .IntersectBy(fileIds, i => i.FileId)
                .ToArray();
        }

        // Nothing to migrate from either source, so the cached entry is dropped and the locker
        // gets no upload slots.
        if (thumbnailsToBeMigrated.Length == 0)
        {
            _thumbnailBlobCache.Remove(locker.Id);
            return [];
        }

        // One upload operation is requested per thumbnail; the ones array has the same length as
        // the thumbnails, e.g. 3 thumbnails give [1, 1, 1].
        var uploadUrls = await _cloudStorageService.CreateUploadOperations(
            Enumerable.Repeat(1, thumbnailsToBeMigrated.Length).ToArray(),
            cancellationToken
        );

        // Pairing relies on the service returning URLs in request order; Zip stops at the shorter
        // sequence, so any shortfall silently drops thumbnails.
        return thumbnailsToBeMigrated.Zip(uploadUrls).ToArray();
    }
}
