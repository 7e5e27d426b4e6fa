/*
 * Keeps decoded legacy thumbnails in memory per locker, so lockers whose blob was already
 * downloaded can be migrated first. Add uses Dictionary.Add, which throws on a duplicate locker
 * id. The downloader removes the entry before adding it again.
 */
using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.Thumbnails.Contracts;

namespace EvriLix.Thumbnails.Migration;

internal sealed class ThumbnailBlobCache : IThumbnailBlobCache
{
    private readonly Dictionary<Guid, LegacyFileThumbnail[]> _thumbnailCache = new();

    public void Add(Guid lockerId, LegacyFileThumbnail[] thumbnails)
    {
        _thumbnailCache.Add(lockerId, thumbnails);
    }

    public void Remove(Guid lockerId)
    {
        _thumbnailCache.Remove(lockerId);
    }

    public bool TryGetThumbnailsForLocker(Guid lockerId, [NotNullWhen(true)] out LegacyFileThumbnail[]? thumbnails)
    {
        if (_thumbnailCache.TryGetValue(lockerId, out var files))
        {
            thumbnails = files;
            return true;
        }

        thumbnails = null;
        return false;
    }
}
