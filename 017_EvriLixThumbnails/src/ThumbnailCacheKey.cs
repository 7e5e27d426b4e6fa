/*
 * Two keys are equal only when both journal id and sequence match.
 */
namespace EvriLix.Thumbnails;

internal readonly record struct ThumbnailCacheKey(Guid JournalId, long Sequence);
