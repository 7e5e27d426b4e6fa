/*
 * Runs the per-locker migration over a set of lockers one after another. Each locker's failure is
 * isolated so the rest still run.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.Thumbnails.Contracts;

namespace EvriLix.Thumbnails.Migration;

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

    public async Task MigrateThumbnails(Locker[] lockers, CancellationToken cancellationToken)
    {
        // First migrate the lockers for which we have the thumbnail data in memory, then migrate the remaining ones.
        var orderedLockers = lockers
            .OrderByDescending(l => _thumbnailBlobCache.TryGetThumbnailsForLocker(l.Id, out _))
            .ToArray();

        foreach (var locker in orderedLockers)
        {
            _logger.LogInformation("Locker `{LockerId}` migration started.", locker.Id);

            try
            {
                // Once cancelled, each remaining locker throws here and is reported through the
                // handler instead of ending the loop.
                cancellationToken.ThrowIfCancellationRequested();

                await _lockerThumbnailsMigrator.MigrateLockerThumbnails(locker, cancellationToken);

                _logger.LogInformation("Locker `{LockerId}` migration ended.", locker.Id);
            }
            catch (Exception ex)
            {
                // Any exception, cancellation included, is logged per locker and not rethrown, so
                // MigrateThumbnails completes normally.
                _exceptionHandler.HandleAsError(ex, $"Locker `{locker.Id}` migration failed.");
            }
        }
    }
}
