using EvriLix.Shared.Contracts.CloudStorage;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data;

namespace EvriLix.Thumbnails.Contracts;

/// <summary>
/// Uploads thumbnails and returns the metadata.
/// </summary>
internal interface IThumbnailMigrationUploader
{
    /// <summary>
    /// Uploads a thumbnail.
    /// </summary>
    /// <param name="thumbnail">Thumbnail.</param>
    /// <param name="uploadUrl">Url to upload the thumbnail </param>
    /// <param name="lockerId">Locker Id.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Metadata containing information about uploaded thumbnail.</returns>
    Task<ThumbnailMetadata> UploadThumbnail(
        LegacyFileThumbnail thumbnail,
        FileUploadUrls uploadUrl,
        Guid lockerId,
        CancellationToken cancellationToken = default
    );
}
