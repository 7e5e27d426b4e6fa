/*
 * Migrates one locker's legacy thumbnails: it asks the preparer for the items still to move,
 * uploads them through the uploader, and writes the returned metadata into the tree through the
 * tree updater. Items are handled in chunks one after another, with up to ten uploads running at
 * once inside a chunk, and each chunk's results are committed before the next chunk starts. A
 * linked cancellation source lets a quota error stop the remaining work without cancelling the
 * caller's token. When nothing is left to migrate, the locker's old blob and its metadata are
 * deleted.
 */
using System.Collections.Concurrent;
using System.Net;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Thumbnails;

internal sealed class LockerThumbnailsMigrator : ILockerThumbnailsMigrator
{
    /// <summary>
    /// Size of each chunk and so the most items sent in one tree update; for example, 120 items
    /// become chunks of 50, 50 and 20, giving three tree updates.
    /// </summary>
    private const int THUMBNAILS_PER_TREE_UPDATE = 50;

    private readonly IThumbnailMigrationUploader _thumbnailMigrationUploader;
    private readonly IThumbnailMigrationTreeUpdater _thumbnailMigrationTreeUpdater;
    private readonly IThumbnailUploadPreparer _thumbnailUploadPreparer;
    private readonly ICloudStorageService _cloudStorageService;
    private readonly IExceptionHandler<ThumbnailMigrationService> _exceptionHandler;
    private readonly ILogger<ThumbnailMigrationService> _logger;

    public LockerThumbnailsMigrator(
        ICloudStorageService cloudStorageService,
        IExceptionHandler<ThumbnailMigrationService> exceptionHandler,
        ILogger<ThumbnailMigrationService> logger,
        IThumbnailMigrationUploader thumbnailMigrationUploader,
        IThumbnailMigrationTreeUpdater thumbnailMigrationTreeUpdater,
        IThumbnailUploadPreparer thumbnailUploadPreparer)
    {
        _thumbnailMigrationUploader = thumbnailMigrationUploader;
        _thumbnailMigrationTreeUpdater = thumbnailMigrationTreeUpdater;
        _thumbnailUploadPreparer = thumbnailUploadPreparer;
        _cloudStorageService = cloudStorageService;
        _exceptionHandler = exceptionHandler;
        _logger = logger;
    }

    public async Task MigrateLockerThumbnails(
        Locker locker,
        CancellationToken migrationCancellationToken)
    {
        // Only this local source is cancelled on a quota error, so the caller's token stays
        // untouched and the two causes can be told apart later.
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(migrationCancellationToken);
        var cancellationToken = linkedCts.Token;

        var thumbnailsToMigrate = await _thumbnailUploadPreparer.GetThumbnailsToMigrate(
            locker,
            cancellationToken);

        // Stops here if cancellation arrived while the items were being prepared, before any
        // upload or blob deletion.
        cancellationToken.ThrowIfCancellationRequested();

        if (thumbnailsToMigrate.Length == 0)
        {
            _logger.LogInformation(
                "No thumbnails to migrate were found for locker `{LockerId}`. Deleting the blob.",
                locker.Id);
            // An empty result is the only case that deletes the blob, so a locker keeps its blob
            // until a later run finds nothing left for it.
            await CleanupThumbnailsBlob(locker);
            return;
        }

        _logger.LogInformation(
            "{ThumbnailsCount} thumbnails found to migrate for locker `{LockerId}`.",
            thumbnailsToMigrate.Length,
            locker.Id);

        var thumbnailChunks = thumbnailsToMigrate.Chunk(THUMBNAILS_PER_TREE_UPDATE);

        // Chunks run one after another, but inside a chunk up to ten uploads share the linked
        // token and can run at the same time.
        var parallelOptions = new ParallelOptions
        {
            CancellationToken = cancellationToken,
            MaxDegreeOfParallelism = 10,
        };
        // Thread-safe because parallel uploads add to it at once; it holds one chunk's results at
        // a time.
        var newMetadata = new ConcurrentDictionary<Guid, ThumbnailMetadata>();

        var uploadedCount = 0;
        foreach (var chunk in thumbnailChunks)
        {
            // If the caller cancelled, this throws; otherwise the cancellation came from the quota
            // error and the loop just stops, leaving the rest for a later run.
            if (cancellationToken.IsCancellationRequested)
            {
                migrationCancellationToken.ThrowIfCancellationRequested();
                break;
            }

            var chunkTask = Parallel.ForEachAsync(chunk, parallelOptions, async (tuple, token) =>
            {
                try
                {
                    var itemMetadata = await _thumbnailMigrationUploader.UploadThumbnail(
                        tuple.Thumbnail,
                        tuple.UploadUrls,
                        locker.Id,
                        token);

                    // Keyed by file id; a second result with the same id is not added, so it is
                    // neither written nor counted.
                    newMetadata.TryAdd(tuple.Thumbnail.FileId, itemMetadata);
                }
                catch (HttpRequestException e) when (e.StatusCode == HttpStatusCode.PaymentRequired)
                {
                    // Cancelling the shared source makes the other uploads in this chunk stop and
                    // makes the loop end before the next chunk.
                    await linkedCts.CancelAsync();
                    _logger.LogError(e, "Cancelling the migration because of low quota.");
                }
                catch (TaskCanceledException)
                {
                    // Task was cancelled, don't have to log it.
                }
                catch (Exception e)
                {
                    // Other failures are logged and swallowed, so one failed item leaves the rest
                    // of the chunk running and is only seen as a shortfall in the final count.
                    _logger.LogError(e, "Encountered an error when migrating a thumbnail.");
                }
            });

            try
            {
                await chunkTask;
            }
            catch (OperationCanceledException) when (!migrationCancellationToken.IsCancellationRequested)
            {
                // Uploads in this chunk that finished before the quota cancellation are still
                // written to the tree below.
            }

            // Writes the tree once per chunk, and only when at least one upload in it succeeded.
            if (!newMetadata.IsEmpty)
            {
                _logger.LogInformation(
                    "Successfully uploaded {Count} elements, updating the tree.",
                    newMetadata.Count);

                await _thumbnailMigrationTreeUpdater.UpdateTreeThumbnails(locker.Id, newMetadata);
                uploadedCount += newMetadata.Count;

                // Emptied so the next chunk's tree update holds only that chunk's results.
                newMetadata.Clear();
            }
        }

        // Any item that failed, was skipped after cancellation or had a duplicate id leaves the
        // count short, and the locker is then left for a later run.
        if (uploadedCount == thumbnailsToMigrate.Length)
        {
            _logger.LogInformation(
                "All thumbnails have been migrated for `{LockerId}`. The blob will be cleaned up on the next iteration.",
                locker.Id);
            return;
        }

        _logger.LogInformation(
            "Some thumbnails for locker `{LockerId}` weren't migrated successfully. Will continue on the next iteration",
            locker.Id);
    }

    private async Task CleanupThumbnailsBlob(Locker locker)
    {
        try
        {
            // Uses no token so a cancelled migration does not abandon the cleanup; if the file
            // deletion throws, the metadata deletion below is skipped.
            await _cloudStorageService.DeleteFiles([locker.ThumbnailsMetadata!.Url], CancellationToken.None);
            await _thumbnailMigrationTreeUpdater.DeleteThumbnailBlobMetadata(locker.Id);
        }
        catch (Exception e)
        {
            // Errors are reported here and not rethrown, so the caller goes on as though the
            // locker had finished.
            _exceptionHandler.HandleAsError(e, "Failed to delete the thumbnails blob.");
        }
    }
}
