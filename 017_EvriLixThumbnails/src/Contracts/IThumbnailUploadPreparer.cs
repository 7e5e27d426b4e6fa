using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data;

namespace EvriLix.Thumbnails.Contracts;

/// <summary>
/// Prepares thumbnails for upload.
/// </summary>
internal interface IThumbnailUploadPreparer
{
    /// <summary>
    /// Get thumbnails and their upload url for a locker.
    /// </summary>
    Task<(LegacyFileThumbnail Thumbnail, FileUploadUrls Url)[]?> GetThumbnailsToMigrate(
        Locker locker,
        CancellationToken cancellationToken
    );
}
