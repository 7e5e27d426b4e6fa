/*
 * Keeps StorageValue items in a private MemoryCache keyed by string, each expiring 60 minutes
 * after it was last added. Set replaces the whole contents, Add overwrites one key, and Get
 * returns null for keys that are absent or expired.
 */
using System;
using System.Linq;
using System.Runtime.Caching;
using System.Collections.Generic;
using EvriLix.Data.Models;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Api
{
    [AppScope(Scope.SINGLETON, appUsing: AppUsing.FULL_LOCKER_NOT_USED)]
    public class KeyValueCache
    {
        private readonly MemoryCache _memCache;
        /// <summary>
        /// Absolute lifetime, counted from each Add, not from the last read.
        /// </summary>
        private const long CacheLifetimeMinutes = 60;

        public KeyValueCache() {
            _memCache = new MemoryCache(Guid.NewGuid().ToString());
        }

        public bool HasItem(string key) {
            return _memCache.Contains(key);
        }

        public void Remove(StorageValue storageValue)
            => Remove(storageValue.Key);

        public void Remove(string key) 
            => _memCache.Remove(key);

        public void Set(IEnumerable<StorageValue> values) {
            Purge();
            foreach (var storageValue in values) {
                // Null entries and null or empty keys are skipped because MemoryCache rejects
                // them.
                if (string.IsNullOrEmpty(storageValue?.Key)) {
                    continue;
                }

                Add(storageValue);
            }
        }

        public void Add(StorageValue storageValue) 
            => Add(storageValue.Key, storageValue);

        public void Add(string key, StorageValue item) {
            // MemoryCache.Add leaves an existing entry in place, so removing it first makes Add
            // overwrite and restart the 60-minute lifetime.
            if (HasItem(key)) {
                Remove(key);
            }

            _memCache.Add(key, item, DateTimeOffset.Now.AddMinutes(CacheLifetimeMinutes));
        }

        public StorageValue Get(string key) {
            if (!HasItem(key)) {
                return null;
            }

            // The item can expire between the Contains check and this read, and a non-StorageValue
            // object also yields null.
            if (!(_memCache.Get(key) is StorageValue found)) {
                return null;
            }

            return found;
        }

        public void Purge() {
            // Keys are copied to a list first, so entries are not removed while the cache itself
            // is being enumerated.
            var keys = _memCache.Select(p => p.Key).ToList();
            foreach (var key in keys) {
                Remove(key);
            }
        }
    }
}
