/*
 * Holds legacy thumbnail arrays keyed by locker id; a successful lookup guarantees the returned
 * array is non-null.
 */
using EvriLix.Shared.Data;
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Thumbnails;

internal interface IThumbnailBlobCache
{
    void Add(Guid lockerId, LegacyFileThumbnail[] thumbnails);

    void Remove(Guid lockerId);

    bool TryGetThumbnailsForLocker(Guid lockerId, [NotNullWhen(true)] out LegacyFileThumbnail[] thumbnails);
}
