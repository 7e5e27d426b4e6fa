/*
 * Uploads one legacy thumbnail to given URLs for a locker; the resulting metadata may be null.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Thumbnails;

internal interface IThumbnailMigrationUploader
{
    Task<ThumbnailMetadata?> UploadThumbnail(LegacyFileThumbnail thumbnail, FileUploadUrls uploadUrl, Guid lockerId,
        CancellationToken cancellationToken = default);
}
