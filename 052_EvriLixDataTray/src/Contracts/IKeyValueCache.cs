using System.Collections.Generic;
using EvriLix.Data.Models;

namespace EvriLix.Data.Tray.Contracts
{
    /// <summary>
    /// The in-memory cache of the API's storage values (Infrastructure's KeyValueCache): values
    /// that expire after a while, or that stay until removed or purged.
    /// </summary>
    public interface IKeyValueCache
    {
        bool HasItem(string key);

        void Remove(StorageValue storageValue);

        void Remove(string key);

        void Set(IEnumerable<StorageValue> values);

        void AddNonExpiring(StorageValue storageValue);

        void Add(StorageValue storageValue);

        StorageValue Get(string key);

        void Purge();
    }
}
