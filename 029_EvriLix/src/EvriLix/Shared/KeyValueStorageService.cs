/*
 * Reads and writes string values in a remote key-value store through the settings API, converting
 * each value it reads to the requested type. SetValue sends the key and value together, while
 * UpdateValue addresses the key separately and sends only the new value.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.ApiServices;

namespace EvriLix.Shared;

internal class KeyValueStorageService : IKeyValueStorageService
{
    private readonly ISettingsApiService _settingsApiService;

    public KeyValueStorageService(ISettingsApiService settingsApiService)
    {
        _settingsApiService = settingsApiService;
    }

    public async Task<T> GetValue<T>(string key, CancellationToken cancellationToken = default)
    {
        try
        {
            StorageValue storageValue = await _settingsApiService.GetStorageValue(key, cancellationToken);

            // Nullable targets are converted to their underlying type, so for int? the string "5"
            // becomes a boxed 5 that the cast accepts. A string that cannot be converted throws.
            return (T)Convert.ChangeType(storageValue.Value, AdjustTargetType(typeof(T)));
        }
        catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            // A 404 means the key is absent and yields default(T): null for references and
            // nullables, zero or false for value types. Any other HTTP status propagates.
            return default;
        }
    }

    public async Task SetValue(string key, string value, CancellationToken cancellationToken = default)
    {
        StorageKeyValuePair request = new() { Key = key, Value = value };

        await _settingsApiService.SetStorageValue(request, cancellationToken);
    }

    public async Task UpdateValue(string key, string value, CancellationToken cancellationToken = default)
    {
        StorageValue request = new() { Value = value };

        await _settingsApiService.UpdateStorageValue(key, request, cancellationToken);
    }

    private static Type AdjustTargetType(Type type)
    {
        Type underlyingType = Nullable.GetUnderlyingType(type);

        return underlyingType ?? type;
    }
}
