using System.IO;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.Thumbnails.Contracts;

/// <summary>
/// Service to download the encrypted thumbnail for a single file/exreg.
/// </summary>
internal interface IThumbnailDownloadService
{
    /// <summary>
    /// Returns the thumbnail stream for one file node as stored, encrypted, in cloud storage.
    /// </summary>
    Task<Stream> DownloadThumbnail(
        FileTreeFile node,
        CancellationToken cancellationToken = default
    );
}
