/*
 * Declares a store of thumbnails keyed by ThumbnailCacheKey, with lookups, a per-key download
 * reservation, and registration of the pending task that produces each key's thumbnail.
 */
using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.Thumbnails.Models;

namespace EvriLix.Thumbnails.Contracts;

internal interface IThumbnailStorage
{
    Task<RalveRiaThumbnail> GetThumbnail(ThumbnailCacheKey key);
    bool TryGetThumbnail(ThumbnailCacheKey key, [MaybeNullWhen(false)] out RalveRiaThumbnail value);
    bool ReserveDownload(ThumbnailCacheKey key);
    Task UpdateStorage(ThumbnailCacheKey key, Task<RalveRiaThumbnail> valueTask);
}
