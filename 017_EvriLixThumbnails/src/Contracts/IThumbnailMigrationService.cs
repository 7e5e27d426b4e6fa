using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.Thumbnails.Contracts;

/// <summary>
/// Service handling migration of thumbnails.
/// </summary>
internal interface IThumbnailMigrationService
{
    /// <summary>
    /// Migrates thumbnails for provided lockers.
    /// </summary>
    /// <param name="lockers">Lockers for which to migrate thumbnails.</param>
    /// <param name="cancellationToken">Token used to cancel the process.</param>
    Task MigrateThumbnails(Locker[] lockers, CancellationToken cancellationToken);
}
