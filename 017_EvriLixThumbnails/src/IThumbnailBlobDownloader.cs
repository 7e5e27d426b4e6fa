/*
 * Downloads a locker's legacy thumbnails as described by the given metadata, cancellably.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Thumbnails;

internal interface IThumbnailBlobDownloader
{
    Task<LegacyFileThumbnail[]> DownloadThumbnails(Guid lockerId, ThumbnailMetadata metadata, CancellationToken cancellationToken = default);
}
