/*
 * Key-value storage store that can be loaded in bulk, cleared, listed, queried with the Try
 * pattern and updated by key.
 */
using EvriLix.Data.Models;

namespace EvriLix.Infrastructure.Settings
{
    public interface IStorageValueManager
    {
        bool ValuesLoaded { get; }

        void Load(StorageValue[] values);

        void Clear();

        StorageValue[] GetAllValues();

        bool TryGetValue(string key, out StorageValue value);

        void AddOrUpdateValue(string key, string value);
    }
}
