/*
 * Keys cached thumbnails by journal and sequence, with value equality for lookups.
 */
namespace EvriLix.Thumbnails.Models;

internal readonly record struct ThumbnailCacheKey(Guid JournalId, long Sequence);
