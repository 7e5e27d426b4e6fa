/*
 * Moves one locker's legacy thumbnails into individually stored files. It asks the upload preparer
 * for the thumbnails still to move, each paired with its upload URLs, and splits them into batches
 * of 50. Each batch is uploaded with up to ten uploads at once, and the new metadata is collected
 * in a shared dictionary. After each batch, the uploaded entries are written to the tree in one
 * call and the dictionary is cleared. If nothing is left to move, the old thumbnails blob and its
 * metadata are deleted instead.
 */
using System.Collections.Concurrent;
using System.Net;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.CloudStorage;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Thumbnails;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data;
using EvriLix.Thumbnails.Contracts;

namespace EvriLix.Thumbnails.Migration;

internal sealed class LockerThumbnailsMigrator : ILockerThumbnailsMigrator
{
    /// <summary>
    /// Caps how many uploads go into one tree update; 120 thumbnails make batches of 50, 50 and 20.
    /// </summary>
    private const int THUMBNAILS_PER_TREE_UPDATE = 50;

    private readonly IThumbnailMigrationUploader _thumbnailMigrationUploader;
    private readonly IThumbnailMigrationTreeUpdater _thumbnailMigrationTreeUpdater;
    private readonly IThumbnailUploadPreparer _thumbnailUploadPreparer;
    private readonly ICloudStorageService _cloudStorageService;
    private readonly IExceptionHandler<ThumbnailMigrationService> _exceptionHandler;
    private readonly ILogger<ThumbnailMigrationService> _logger;

    public LockerThumbnailsMigrator(ICloudStorageService cloudStorageService,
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

    public async Task MigrateLockerThumbnails(Locker locker, CancellationToken migrationCancellationToken)
    {
        // A linked source lets the low-quota handler cancel this locker's migration without
        // cancelling the caller's token, while caller cancellation still flows in.
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(migrationCancellationToken);
        var cancellationToken = linkedCts.Token;

        var thumbnailsToMigrate = await _thumbnailUploadPreparer.GetThumbnailsToMigrate(locker, cancellationToken);
        cancellationToken.ThrowIfCancellationRequested();
        // An empty result means every thumbnail was moved by an earlier run, so only the old blob
        // remains to remove.
        if (thumbnailsToMigrate.Length == 0)
        {
            _logger.LogInformation("No thumbnails to migrate were found for locker `{LockerId}`. Deleting the blob.", locker.Id);
            await CleanupThumbnailsBlob(locker);
            return;
        }

        _logger.LogInformation("{ThumbnailsCount} thumbnails found to migrate for locker `{LockerId}`.",
            thumbnailsToMigrate.Length,
            locker.Id);

        var batchedThumbnails = thumbnailsToMigrate.Chunk(THUMBNAILS_PER_TREE_UPDATE);

        var parallelOptions = new ParallelOptions
        {
            CancellationToken = cancellationToken,
            MaxDegreeOfParallelism = 10,
        };

        // Concurrent because the parallel upload callbacks add entries at the same time. It is
        // keyed by file id, so a repeated id keeps its first entry.
        var newMetadata = new ConcurrentDictionary<Guid, ThumbnailMetadata>();
        var uploadedCount = 0;

        foreach (var batch in batchedThumbnails)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Each failure is caught inside the callback so that one bad thumbnail does not stop
            // the rest of the batch; that thumbnail is just not counted.
            var batchUpload = Parallel.ForEachAsync(batch, parallelOptions, async (tuple, token) =>
            {
                try
                {
                    var (thumbnail, uploadUrl) = tuple;
                    var thumbnailMetadata = await _thumbnailMigrationUploader.UploadThumbnail(thumbnail, uploadUrl, locker.Id, token);
                    newMetadata.TryAdd(thumbnail.FileId, thumbnailMetadata);
                }
                catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.PaymentRequired)
                {
                    // Quota exhaustion will fail every later upload as well, so the whole
                    // migration is cancelled, including the uploads still running in this batch.
                    await linkedCts.CancelAsync();
                    _logger.LogError(ex, "Cancelling the migration because of low quota.");
                }
                catch (TaskCanceledException)
                {
                    // NOOP - the operation has to be cancelled
                }
                catch (Exception ex)
                {
                    // Catching an exception just to log it so that the methods does not break and the tree update can continue. 
                    _logger.LogError(ex, "Encountered an error when migrating a thumbnail.");
                }
            });
            try
            {
                await batchUpload;
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // The cancellation is raised again after the tree update below.
            }

            if (!newMetadata.IsEmpty)
            {
                _logger.LogInformation("Successfully uploaded {Count} elements, updating the tree.", newMetadata.Count);
                // No token is passed, so the tree update for already uploaded thumbnails still
                // runs after cancellation; otherwise those uploads would be orphaned.
                await _thumbnailMigrationTreeUpdater.UpdateTreeThumbnails(locker.Id, newMetadata);
                uploadedCount += newMetadata.Count;
                newMetadata.Clear();
            }

            // Ends the loop after the partial batch has been saved when the migration was
            // cancelled.
            cancellationToken.ThrowIfCancellationRequested();
        }

        // The blob is not deleted here. Deletion is left to the empty-result branch above on a
        // later call.
        if (uploadedCount == thumbnailsToMigrate.Length)
        {
            _logger.LogInformation("All thumbnails have been migrated for `{LockerId}`. The blob will be cleaned up on the next iteration.", locker.Id);
            return;
        }

        _logger.LogInformation("Some thumbnails for locker `{LockerId}` weren't migrated successfully. Will continue on the next iteration", locker.Id);
    }

    private async Task CleanupThumbnailsBlob(Locker locker)
    {
        try
        {
            // CancellationToken.None keeps the cleanup from being cut short by migration
            // cancellation. Failures are reported to the exception handler and never thrown to the
            // caller.
            await _cloudStorageService.DeleteFiles([locker.ThumbnailsMetadata!.Url], CancellationToken.None);
            await _thumbnailMigrationTreeUpdater.DeleteThumbnailBlobMetadata(locker.Id);
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsError(ex, "Failed to delete the thumbnails blob.");
        }
    }
}
