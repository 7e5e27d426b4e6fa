using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.Thumbnails.Contracts;

/// <summary>
/// Cache of downloaded thumbnail blobs.
/// </summary>
internal interface IThumbnailBlobCache
{
    /// <summary>
    /// Caches thumbnail for a locker.
    /// </summary>
    /// <param name="lockerId">Id of the locker.</param>
    /// <param name="thumbnails">Cached thumbnail.</param>
    void Add(Guid lockerId, LegacyFileThumbnail[] thumbnails);

    /// <summary>
    /// Removes cached thumbnails for a locker.
    /// </summary>
    /// <param name="lockerId">Id of the locker.</param>
    void Remove(Guid lockerId);

    /// <summary>
    /// Tries to get thumbnails for a specified locker.
    /// </summary>
    /// <param name="lockerId">Id of the locker.</param>
    /// <param name="thumbnails">Thumbnails for the locker.</param>
    /// <returns>True if thumbnails for the locker were found, false otherwise.</returns>
    bool TryGetThumbnailsForLocker(
        Guid lockerId,
        [NotNullWhen(true)] out LegacyFileThumbnail[]? thumbnails
    );
}
