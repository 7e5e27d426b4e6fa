using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;

namespace EvriLix.Thumbnails.Contracts;

/// <summary>
/// Fetches thumbnails from the cloud storage.
/// </summary>
public interface IThumbnailFetcher
{
    /// <summary>
    /// Fetches thumbnails at the given path and decrypts them.
    /// </summary>
    /// <param name="node">The node to fetch thumbnail for.</param>
    /// <param name="path">The thumbnail's full path.</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>A thumbnail object.</returns>
    Task<RalveRiaThumbnail?> FetchThumbnails(Node node, string path, CancellationToken cancellationToken = default);
}
