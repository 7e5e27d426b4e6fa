/*
 * Keeps each locker's decoded thumbnails in memory under the locker id; the downloader fills it
 * and the migration service checks it to choose which lockers go first.
 */
using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared.Data;

namespace EvriLix.Thumbnails;

internal sealed class ThumbnailBlobCache : IThumbnailBlobCache
{
    private readonly Dictionary<Guid, LegacyFileThumbnail[]> _thumbnailCache = new();

    /// <summary>
    /// Dictionary.Add throws when the locker already has an entry, so callers remove the old entry
    /// first.
    /// </summary>
    public void Add(Guid lockerId, LegacyFileThumbnail[] thumbnails)
        => _thumbnailCache.Add(lockerId, thumbnails);

    public void Remove(Guid lockerId)
        => _thumbnailCache.Remove(lockerId);

    /// <summary>
    /// Returns false and a null array when the locker has no entry.
    /// </summary>
    public bool TryGetThumbnailsForLocker(
        Guid lockerId,
        [NotNullWhen(true)] out LegacyFileThumbnail[]? thumbnails)
    {
        if (_thumbnailCache.TryGetValue(lockerId, out var cachedThumbnails))
        {
            thumbnails = cachedThumbnails;
            return true;
        }

        thumbnails = null;
        return false;
    }
}
