/*
 * Builds the list of legacy thumbnails still needing migration for a locker, each paired with an
 * upload operation. Candidate files are locker files without new thumbnail metadata. Legacy
 * thumbnails come from the blob cache, or are downloaded when the cache misses or has no overlap,
 * and are filtered to those candidates. One upload operation is then created per thumbnail and
 * matched by position.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Thumbnails;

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
        ILogger<ThumbnailUploadPreparer> logger)
    {
        _thumbnailBlobCache = thumbnailBlobCache;
        _thumbnailBlobDownloader = thumbnailBlobDownloader;
        _cloudStorageService = cloudStorageService;
        _logger = logger;
    }
    
    public async Task<(LegacyFileThumbnail Thumbnail, FileUploadUrls UploadUrls)[]> GetThumbnailsToMigrate(
        Locker locker,
        CancellationToken cancellationToken)
    {
        // A locker without thumbnails metadata throws ArgumentNullException before any cache
        // lookup.
        ArgumentNullException.ThrowIfNull(locker.ThumbnailsMetadata);
        
        // Items that already have ThumbnailMetadata are excluded, so already-migrated files are
        // not migrated again.
        var fileIds = locker.Files
            .Where(f => f is { Type: LockerItemType.File, ThumbnailMetadata: null })
            .Select(f => f.Id)
            .ToArray();
        
        LegacyFileThumbnail[] thumbnailsToBeMigrated;
        if (_thumbnailBlobCache.TryGetThumbnailsForLocker(locker.Id, out var thumbnails))
        {
            // Cache hit.
            _logger.LogInformation("Found cached thumbnails for locker `{LockerId}`.", locker.Id);
            // IntersectBy keeps thumbnails whose FileId is among fileIds, one per distinct id;
            // cached [A, B, C] with fileIds [B, D] gives [B].
            thumbnailsToBeMigrated = thumbnails
                .IntersectBy(fileIds, i => i.FileId)
                .ToArray();

            // No overlap is treated as a stale cache; the fresh download is used but not written
            // back to the cache here.
            if (thumbnailsToBeMigrated.Length == 0)
            {
                _logger.LogInformation("The cache and file tree are out-of-sync. Re-downloading thumbnails for locker `{LockerId}`", locker.Id);
                // CancellationToken.None means this download ignores the caller's token.
                var freshThumbnails = await _thumbnailBlobDownloader.DownloadThumbnails(
                    locker.Id,
                    locker.ThumbnailsMetadata,
                    cancellationToken: CancellationToken.None);
                thumbnailsToBeMigrated = freshThumbnails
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
                cancellationToken: CancellationToken.None);
            thumbnailsToBeMigrated = downloadedThumbnails
                .IntersectBy(fileIds, i => i.FileId)
                .ToArray();
        }

        // With nothing left to migrate, the locker's cache entry is dropped; this also covers
        // lockers whose files are all migrated.
        if (thumbnailsToBeMigrated.Length == 0)
        {
            _thumbnailBlobCache.Remove(locker.Id);
            return [];
        }

        // One entry per thumbnail, each 1: three thumbnails request [1, 1, 1], matching the single
        // part UploadThumbnail expects.
        var outputKeys = await _cloudStorageService.CreateUploadOperations(
            Enumerable.Repeat(1, thumbnailsToBeMigrated.Length).ToArray(),
            cancellationToken);
        
        // Zip pairs by position and stops at the shorter sequence, so thumbnails beyond the
        // returned upload operations are dropped.
        return thumbnailsToBeMigrated.Zip(outputKeys).ToArray();
    }
}
