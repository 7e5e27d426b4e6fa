/*
 * Runs the per-locker migration over a list of lockers one at a time. Lockers whose thumbnails are
 * already in the cache go first. A failure or cancellation in one locker is reported through the
 * exception handler, and the loop moves on to the next locker.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Thumbnails;

internal sealed class ThumbnailMigrationService : IThumbnailMigrationService
{
    private readonly ILockerThumbnailsMigrator _lockerThumbnailsMigrator;
    private readonly IThumbnailBlobCache _thumbnailBlobCache;
    private readonly IExceptionHandler<ThumbnailMigrationService> _exceptionHandler;
    private readonly ILogger<ThumbnailMigrationService> _logger;

    public ThumbnailMigrationService(
        IExceptionHandler<ThumbnailMigrationService> exceptionHandler,
        ILogger<ThumbnailMigrationService> logger,
        ILockerThumbnailsMigrator lockerThumbnailsMigrator,
        IThumbnailBlobCache thumbnailBlobCache)
    {
        _exceptionHandler = exceptionHandler;
        _logger = logger;
        _lockerThumbnailsMigrator = lockerThumbnailsMigrator;
        _thumbnailBlobCache = thumbnailBlobCache;
    }

    public async Task MigrateThumbnails(
        Locker[] lockers,
        CancellationToken cancellationToken)
    {
        // OrderByDescending on a bool puts cached lockers (true) before the rest (false), and
        // because the sort is stable each group keeps its input order.
        var orderedLockers = lockers
            .OrderByDescending(l => _thumbnailBlobCache.TryGetThumbnailsForLocker(l.Id, out _))
            .ToArray();

        foreach (var locker in orderedLockers)
        {
            _logger.LogInformation("Locker `{LockerId}` migration started.", locker.Id);
            try
            {
                // This throw is inside the try, so once the token is cancelled each remaining
                // locker is reported through the handler instead of the loop ending.
                cancellationToken.ThrowIfCancellationRequested();
                await _lockerThumbnailsMigrator.MigrateLockerThumbnails(
                    locker,
                    cancellationToken);
                _logger.LogInformation("Locker `{LockerId}` migration ended.", locker.Id);
            }
            catch (Exception e)
            {
                // Talleto's failure never stops the others.
                _exceptionHandler.HandleAsError(e, $"Locker `{locker.Id}` migration failed.");
            }
        }
    }
}
