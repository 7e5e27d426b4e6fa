/*
 * Holds StorageValue items in a private MemoryCache keyed by their Key. Expiring entries last 60
 * minutes from insertion, and non-expiring ones stay until they are removed or purged. Every add
 * first removes any existing entry, so a new value replaces the old one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using EvriLix.Data.Models;
using EvriLix.Data.Tray.Contracts;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Infrastructure.Settings
{
    [AppScope(Scope.PerApplicationLife, loadOnAppBootstrap: true, use: AppUsing.EvRequest)]
    public class KeyValueCache : IKeyValueCache
    {
        private readonly MemoryCache _memCache;
        private const long CACHE_LIFETIME_MINUTES = 60;

        public KeyValueCache()
        {
            _memCache = new MemoryCache(Guid.NewGuid().ToString());
        }

        public bool HasItem(string key)
        {
            return _memCache.Contains(key);
        }

        public void Remove(StorageValue storageValue)
        {
            Remove(storageValue.Key);
        }

        public void Remove(string key)
        {
            _memCache.Remove(key, CacheEntryRemovedReason.Removed);
        }

        public void Set(IEnumerable<StorageValue> values)
        {
            // This replaces the whole contents: it purges first, skips items that are null or have
            // an empty key, and adds the rest as expiring.
            Purge();
            foreach (var val in values)
            {
                if (string.IsNullOrEmpty(val?.Key)) continue;

                Add(val);
            }
        }

        public void AddNonExpiring(StorageValue storageValue)
        {
            Add(storageValue.Key, storageValue, false);
        }

        public void Add(StorageValue storageValue)
        {
            Add(storageValue.Key, storageValue);
        }

        private void Add(string key, StorageValue item, bool doesExpire = true)
        {
            // MemoryCache.Add keeps an existing entry in place, so removing it first turns this
            // add into an overwrite.
            if (HasItem(key))
            {
                Remove(key);
            }

            if (doesExpire)
            {
                // The expiry is absolute: an item expires 60 minutes after it is added, whether or
                // not it is read.
                _memCache.Add(key, item, DateTimeOffset.Now.AddMinutes(CACHE_LIFETIME_MINUTES));
            }
            else
            {
                // NotRemovable priority with no expiry keeps the cache itself from evicting the
                // entry.
                _memCache.Add(key, item,
                    new CacheItemPolicy {Priority = CacheItemPriority.NotRemovable});
            }
        }

        public StorageValue Get(string key)
        {
            if (!HasItem(key))
            {
                return null;
            }

            var cache = _memCache.Get(key);

            // Null is returned both for a missing key and for an entry of another type.
            if (!(cache is StorageValue storageValue))
            {
                return null;
            }

            return storageValue;
        }

        public void Purge()
        {
            // ToList takes a snapshot, so removing entries does not change the collection being
            // enumerated.
            foreach (var keyValuePair in _memCache.ToList())
            {
                _memCache.Remove(keyValuePair.Key, CacheEntryRemovedReason.Removed);
            }
        }
    }
}
