/*
 * Returns a stream holding the thumbnail for one file-tree file.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Thumbnails;

internal interface IThumbnailDownloadService
{
    Task<Stream> DownloadThumbnail(FileTreeFile node, CancellationToken cancellationToken = default);
}
