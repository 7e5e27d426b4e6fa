/*
 * Migrates thumbnails for a batch of lockers, honouring cancellation.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Thumbnails;

internal interface IThumbnailMigrationService
{
    Task MigrateThumbnails(Locker[] lockers, CancellationToken cancellationToken);
}
