/*
 * Pairs a locker's legacy thumbnails with the upload URLs each will use.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Thumbnails;

internal interface IThumbnailUploadPreparer
{
    Task<(LegacyFileThumbnail Thumbnail, FileUploadUrls UploadUrls)[]> GetThumbnailsToMigrate(Locker locker, CancellationToken cancellationToken);
}
