
/*
 * Declares get, set and update calls for stored key-value entries; set takes a whole pair, update
 * takes a key plus a value, and all three return a pair.
 */
namespace EvriLix.Shared.Contracts.ApiServices;
internal interface ISettingsApiService
{
    Task<StorageKeyValuePair> GetStorageValue(string key, CancellationToken token = default);
    Task<StorageKeyValuePair> SetStorageValue(StorageKeyValuePair keyValuePair, CancellationToken token = default);

    Task<StorageKeyValuePair> UpdateStorageValue(
        string key,
        StorageValue storageValue,
        CancellationToken token = default);
}
