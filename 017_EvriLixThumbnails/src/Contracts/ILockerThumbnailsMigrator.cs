using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.Thumbnails.Contracts;

/// <summary>
/// Handles migration of thumbnails for a single Locker.
/// </summary>
internal interface ILockerThumbnailsMigrator
{
    /// <summary>
    /// Migrates thumbnails for a Locker.
    /// </summary>
    /// <param name="locker">Locker for which thumbnails should be migrated.</param>
    /// <param name="migrationCancellationToken">Token used to cancel the migration process.</param>
    Task MigrateLockerThumbnails(Locker locker, CancellationToken migrationCancellationToken);
}
