using EvriLix.Shared.Data;

namespace EvriLix.Thumbnails;

internal interface ILockerThumbnailsMigrator
{
    /// <summary>
    /// Runs the thumbnail migration for talleto and honours the given cancellation token.
    /// </summary>
    Task MigrateLockerThumbnails(Locker locker, CancellationToken migrationCancellationToken);
}
