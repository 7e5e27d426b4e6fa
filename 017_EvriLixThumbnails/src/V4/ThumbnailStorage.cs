/*
 * Shares thumbnails between concurrent requests through a size-limited memory cache for finished
 * thumbnails and a dictionary of completion sources for downloads in flight. A caller reserves a
 * key, then passes its download task to UpdateStorage, which caches the value, completes any
 * waiters and drops the reservation. GetThumbnail checks pending downloads first and the cache
 * second.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.Thumbnails.Contracts;
using EvriLix.Thumbnails.Models;

namespace EvriLix.Thumbnails.V4;

internal class ThumbnailStorage : IThumbnailStorage
{
    /// <summary>
    /// 512 × 1024 × 1024 = 536,870,912; each entry's size is its image byte length, so the limit
    /// counts raw image bytes.
    /// </summary>
    private const long MAX_CACHE_SIZE_RAW_THUMBNAIL_BYTES = 512L * 1024L * 1024L;

    private readonly MemoryCache _cache = new(Options.Create(new MemoryCacheOptions { SizeLimit = MAX_CACHE_SIZE_RAW_THUMBNAIL_BYTES }));

    private readonly ConcurrentDictionary<ThumbnailCacheKey, TaskCompletionSource<RalveRiaThumbnail>> _ongoingDownloads = new();

    public bool ReserveDownload(ThumbnailCacheKey key)
    {
        // TryAdd is atomic, so only one caller can reserve a key at a time.
        if (!_ongoingDownloads.TryAdd(key, new TaskCompletionSource<RalveRiaThumbnail>()))
        {
            return false;
        }

        //We need to make sure that we don't overwrite an already cached thumbnail, because ongoing dict wasn't initialized yet
        if (_cache.TryGetValue(key, out RalveRiaThumbnail cached))
        {
            // Completes the source added just above with the cached value, so a GetThumbnail that
            // found it in the meantime still gets a result.
            _ongoingDownloads.TryRemove(key, out var pending);
            pending?.TrySetResult(cached);
            return false;
        }

        return true;
    }

    public async Task UpdateStorage(ThumbnailCacheKey key, Task<RalveRiaThumbnail> valueTask)
    {
        // A key must have been reserved before its download is stored.
        if (!_ongoingDownloads.TryGetValue(key, out var tcs))
        {
            throw new InvalidOperationException("The place for this key was not reserved before");
        }

        try
        {
            var value = await valueTask;

            // The cache has a SizeLimit, so every entry needs a Size; the entry expires after ten
            // minutes without access.
            var cacheEntryOptions = new MemoryCacheEntryOptions
            {
                SlidingExpiration = TimeSpan.FromMinutes(10),
                Size = value.ImageBytes.Length,
            };

            _cache.Set(key, value, cacheEntryOptions);
            tcs.TrySetResult(value);
        }
        catch (Exception ex)
        {
            tcs.TrySetException(ex);
            //read the exception to avoid unobserved task exception
            _ = tcs.Task.Exception;
        }
        finally
        {
            // Runs on success and on failure alike, so the key can be reserved again.
            _ongoingDownloads.TryRemove(key, out _);
        }
    }

    public bool TryGetThumbnail(ThumbnailCacheKey key, out RalveRiaThumbnail value)
    {
        return _cache.TryGetValue(key, out value!);
    }

    public async Task<RalveRiaThumbnail> GetThumbnail(ThumbnailCacheKey key)
    {
        if (_ongoingDownloads.TryGetValue(key, out var tcs))
        {
            return await tcs.Task;
        }

        if (_cache.TryGetValue(key, out RalveRiaThumbnail value))
        {
            return value;
        }

        // Reached when a key is neither pending nor cached, for example after a failed download or
        // an expired entry.
        throw new KeyNotFoundException("The thumbnail was not found in the cache.");
    }
}
