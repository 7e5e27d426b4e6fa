using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data;

namespace EvriLix.Thumbnails.Contracts;

/// <summary>
/// Downloads thumbnails blob from cloud storage.
/// </summary>
internal interface IThumbnailBlobDownloader
{
    /// <summary>
    /// Downloads thumbnails from cloud storage.
    /// </summary>
    /// <param name="lockerId">Id of the locker for which the operation is performed.</param>
    /// <param name="metadata">Metadata containing original thumbnails URLs.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Array of deserialized thumbnails.</returns>
    Task<LegacyFileThumbnail[]> DownloadThumbnails(
        Guid lockerId,
        ThumbnailMetadata metadata,
        CancellationToken cancellationToken = default
    );
}
