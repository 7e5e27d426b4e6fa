/*
 * Stores key-value pairs that expire a fixed lifetime after they were last added, set or
 * refreshed. Values live in _valueMap, each key maps to a generated GUID string in _keyMap, and a
 * MemoryCache entry under that GUID holds the key itself with an absolute expiry. When a cache
 * entry leaves MemoryCache, OnRemovedFromCache raises ItemRemoved and, unless the reason is
 * Removed, drops the key from both maps. ContainsKey and TryGetValue treat a key as present only
 * when all three stores hold it.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;

namespace Melranex.Communication.Ipc.Cache
{
    public sealed class CacheDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IDisposable
    {
        private readonly TimeSpan _cacheLifetime;

        private readonly MemoryCache _memCache;

        /// <summary>
        /// A new policy is built on each read, so every add starts its own expiry clock from now:
        /// with a five-minute lifetime, an entry added at time t expires at t+5m, and a Refresh at
        /// t+3m moves that to t+8m.
        /// </summary>
        private CacheItemPolicy CacheItemPolicy => new CacheItemPolicy
        {
            RemovedCallback = OnRemovedFromCache,
            AbsoluteExpiration = DateTimeOffset.Now.Add(_cacheLifetime),
        };

        private readonly ConcurrentDictionary<TKey, string> _keyMap =
            new ConcurrentDictionary<TKey, string>();

        private readonly ConcurrentDictionary<TKey, TValue> _valueMap =
            new ConcurrentDictionary<TKey, TValue>();

        public CacheDictionary(TimeSpan lifetime)
        {
            _cacheLifetime = lifetime;
            _memCache = new MemoryCache(Guid.NewGuid().ToString("D"));
        }

        public void Dispose()
        {
            _memCache?.Dispose();
        }

        public TValue this[TKey key]
        {
            // Reads only _valueMap without checking the cache entry; a missing key throws
            // KeyNotFoundException.
            get => _valueMap[key];
            set => SetValue(key, value);
        }

        public ICollection<TKey> Keys => _valueMap.Keys;

        public ICollection<TValue> Values => _valueMap.Values;

        public int Count => _valueMap.Count;

        public bool IsReadOnly => false;

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return ContainsKey(item.Key);
        }

        public bool ContainsKey(TKey key)
        {
            // The key must have its GUID mapping, its value and a cache entry under that GUID.
            return _keyMap.ContainsKey(key)
                && _valueMap.ContainsKey(key)
                && _memCache.Contains(_keyMap[key]);
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            return Remove(item.Key);
        }

        public bool Remove(TKey key)
        {
            string _;
            TValue __;
            // If the cache entry is already gone, the maps are left alone and false is returned. A
            // key that was never added, or was removed or expired, is not in _keyMap and returns
            // false too.
            return _keyMap.TryGetValue(key, out var cacheKey)
                && _memCache.Remove(cacheKey, CacheEntryRemovedReason.Removed) != null
                && _keyMap.TryRemove(key, out _)
                && _valueMap.TryRemove(key, out __);
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public void Add(TKey key, TValue value)
        {
            // The cache entry stores the key itself, so the removal callback and TryGetValue can
            // get back from the GUID to the key.
            _valueMap.TryAdd(key, value);
            _memCache.Add(GenerateCacheKey(key), key, CacheItemPolicy);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _valueMap.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _valueMap.GetEnumerator();
        }

        public void Clear()
        {
            // Each removal raises the callback with reason Removed, which leaves the maps alone,
            // so both are cleared afterwards.
            foreach (var kvp in _memCache.ToList())
            {
                _memCache.Remove(kvp.Key, CacheEntryRemovedReason.Removed);
            }

            _keyMap.Clear();
            _valueMap.Clear();
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            _valueMap.ToArray().CopyTo(array, arrayIndex);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            if (!ContainsKey(key))
            {
                value = default(TValue);
                return false;
            }

            // The cache value is the dictionary key; it is type-checked and then used to look up
            // the stored value.
            var val = _memCache.Get(_keyMap[key]);
            TKey cachedKey;
            if (val is TKey)
            {
                cachedKey = (TKey) val;
            }
            else
            {
                value = default(TValue);
                return false;
            }

            value = _valueMap[cachedKey];
            return true;
        }

        public event EventHandler<CacheDictionaryEntryRemovedArguments<TKey, TValue>> ItemRemoved;

        public void Refresh(TKey key)
        {
            if (!_keyMap.ContainsKey(key))
                throw new KeyNotFoundException($"Key {key} is not present in the dictionary!");
            // Removing and re-adding under the same GUID restarts the expiry, and reason Removed
            // keeps the callback from clearing the maps.
            _memCache.Remove(_keyMap[key], CacheEntryRemovedReason.Removed);
            _memCache.Add(_keyMap[key], key, CacheItemPolicy);
        }

        /// <summary>
        /// Entries whose value is not a TKey are ignored. ItemRemoved fires for every reason, but
        /// only expiry, eviction and other non-Removed reasons clear the maps, because Remove,
        /// Clear, Refresh and SetValue handle the maps themselves.
        /// </summary>
        private void OnRemovedFromCache(CacheEntryRemovedArguments args)
        {
            TKey key;
            var val = args.CacheItem.Value;
            if (val is TKey)
                key = (TKey) val;
            else
                return;
            ItemRemoved?.Invoke(this, new CacheDictionaryEntryRemovedArguments<TKey, TValue>(key, _valueMap[key], args.RemovedReason));
            if (args.RemovedReason == CacheEntryRemovedReason.Removed)
                return;
            if (_keyMap.ContainsKey(key))
            {
                _keyMap.TryRemove(key, out _);
            }
            if (_valueMap.ContainsKey(key))
            {
                _valueMap.TryRemove(key, out _);
            }
        }

        public void SetValue(TKey key, TValue value)
        {
            if (!_keyMap.ContainsKey(key))
            {
                Add(key, value);
                return;
            }
            // For a known key the value is replaced and its cache entry re-added under the same
            // GUID, restarting its lifetime as Refresh does.
            _valueMap[key] = value;
            _memCache.Remove(_keyMap[key], CacheEntryRemovedReason.Removed);
            _memCache.Add(_keyMap[key], key, CacheItemPolicy);
        }

        private string GenerateCacheKey(TKey key)
        {
            var generatedKey = Guid.NewGuid().ToString("D");
            _keyMap.TryAdd(key, generatedKey);
            return generatedKey;
        }
    }

    /// <summary>
    /// Event data for ItemRemoved: the removed key, its value at removal time and the MemoryCache
    /// removal reason.
    /// </summary>
    public sealed class CacheDictionaryEntryRemovedArguments<TKey, TValue> : EventArgs
    {
        public TKey Key { get; }

        public TValue Value { get; }

        public CacheEntryRemovedReason Reason { get; }

        internal CacheDictionaryEntryRemovedArguments(TKey key, TValue value, CacheEntryRemovedReason reason)
        {
            Key = key;
            Value = value;
            Reason = reason;
        }
    }
}
