/*
 * Caches downloaded thumbnails and coordinates concurrent downloads so that each key is fetched by
 * one caller at a time. A caller reserves a key with ReserveDownload and must then pass the
 * download task to UpdateStorage, which caches the result or hands the failure to waiters and
 * clears the reservation; UpdateStorage on an unreserved key throws. GetThumbnail first awaits a
 * pending reservation, then falls back to the cache.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using EvriLix.Shared.Data;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Thumbnails;

internal interface IThumbnailStorage
{
    Task<RalveRiaThumbnail> GetThumbnail(ThumbnailCacheKey key);

    bool TryGetThumbnail(ThumbnailCacheKey key, [MaybeNullWhen(false)] out RalveRiaThumbnail value);

    bool ReserveDownload(ThumbnailCacheKey key);

    Task UpdateStorage(ThumbnailCacheKey key, Task<RalveRiaThumbnail> valueTask);
}

internal class ThumbnailStorage : IThumbnailStorage
{
    /// <summary>
    /// 512 * 1024 * 1024 = 536,870,912, which is within int range; since each entry's Size is its
    /// byte length, this caps total cached image bytes at 512 MiB.
    /// </summary>
    private const long MAX_CACHE_SIZE_RAW_THUMBNAIL_BYTES = 512 * 1024 * 1024;

    private readonly MemoryCache _cache = new(
        optionsAccessor: Options.Create(
            new MemoryCacheOptions
            {
                SizeLimit = MAX_CACHE_SIZE_RAW_THUMBNAIL_BYTES
            }
        )
    );

    /// <summary>
    /// Holds one completion source per reserved key; its task is what concurrent GetThumbnail
    /// callers wait on until the download ends.
    /// </summary>
    private readonly ConcurrentDictionary<ThumbnailCacheKey, TaskCompletionSource<RalveRiaThumbnail>> _ongoingDownloads = new();

    public bool ReserveDownload(ThumbnailCacheKey key)
    {
        
        bool reserved = _ongoingDownloads.TryAdd(key, new TaskCompletionSource<RalveRiaThumbnail>());
        if (!reserved)
        {
            return false;
        }

        // Checked after reserving, so a value cached in the meantime completes the reservation's
        // waiters and frees the key instead of causing a re-download.
        bool alreadyInStorage = _cache.TryGetValue(key, out RalveRiaThumbnail? cachedValue);
        if (alreadyInStorage)
        {
            if (_ongoingDownloads.TryRemove(key, out TaskCompletionSource<RalveRiaThumbnail>? pending))
            {
                pending.TrySetResult(cachedValue!);
            }
            return false;
        }

        return true;
    }

    public async Task UpdateStorage(ThumbnailCacheKey key, Task<RalveRiaThumbnail> valueTask)
    {
        TaskCompletionSource<RalveRiaThumbnail>? tcs;
        if (_ongoingDownloads.TryGetValue(key, out tcs) == false)
        {
            throw new InvalidOperationException("The place for this key was not reserved before");
        }

        try
        {
            RalveRiaThumbnail value = await valueTask;

            MemoryCacheEntryOptions options = new()
            {
                SlidingExpiration = TimeSpan.FromMinutes(10),
                Size = value.ImageBytes.Length
            };

            _cache.Set(key, value, options);

            tcs.TrySetResult(value);
        }
        catch (Exception e)
        {
            tcs.TrySetException(e);
            // Reads the exception so it counts as observed when nobody awaits this task.
            _ = tcs.Task.Exception;
        }
        finally
        {
            _ongoingDownloads.TryRemove(key, out _);
        }
    }

    public bool TryGetThumbnail(ThumbnailCacheKey key, [MaybeNullWhen(false)] out RalveRiaThumbnail value)
    {
        return _cache.TryGetValue(key, out value);
    }

    public async Task<RalveRiaThumbnail> GetThumbnail(ThumbnailCacheKey key)
    {
        if (_ongoingDownloads.TryGetValue(key, out TaskCompletionSource<RalveRiaThumbnail>? downloadTask))
        {
            return await downloadTask.Task;
        }

        if (_cache.TryGetValue(key, out RalveRiaThumbnail? cachedThumbnail))
        {
            return cachedThumbnail;
        }

        throw new KeyNotFoundException("The thumbnail was not found in the cache.");
    }
}
