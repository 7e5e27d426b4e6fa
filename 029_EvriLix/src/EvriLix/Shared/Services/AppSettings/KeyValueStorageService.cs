/*
 * Stores and reads string values in the backend key-value storage through ISettingsApiService.
 * GetValue converts the stored value to the caller's type, while SetValue creates an entry and
 * UpdateValue patches an existing one; both discard the returned entry.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Web;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.ApiServices;
using EvriLix.Shared.Contracts.AppSettings;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Models.AppSettings;

namespace EvriLix.Shared.Services.AppSettings;

internal class KeyValueStorageService : IKeyValueStorageService
{
    private readonly ISettingsApiService _settingsApiService;

    public KeyValueStorageService(ISettingsApiService settingsApiService)
    {
        _settingsApiService = settingsApiService;
    }

    public async Task<T?> GetValue<T>(string key, CancellationToken cancellationToken = default)
    {
        try
        {
            var response = await _settingsApiService.GetStorageValue(key, cancellationToken);

            // Nullable targets are unwrapped first, because Convert.ChangeType cannot convert to
            // Nullable<T>; for int?, a stored "42" converts to int 42 and is then cast back to
            // int?.
            var adjustedTargetType = AdjustTargetType(typeof(T));

            return (T?)Convert.ChangeType(response.Value, adjustedTargetType);
        }
        catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            // A missing key yields default(T): null for reference and nullable types, 0 for int.
            // Other HTTP failures and conversion errors propagate.
            return default;
        }
    }

    public async Task SetValue(string key, string value, CancellationToken cancellationToken = default)
    {
        var storageValue = new StorageKeyValuePair
        {
            Key = key,
            Value = value,
        };

        await _settingsApiService.SetStorageValue(storageValue, cancellationToken);
    }

    public async Task UpdateValue(string key, string value, CancellationToken cancellationToken = default)
    {
        var storageValue = new StorageValue
        {
            Value = value,
        };

        await _settingsApiService.UpdateStorageValue(key, storageValue, cancellationToken);
    }

    private static Type AdjustTargetType(Type type)
    {
        // Returns the T of Nullable<T>; any other type, reference types included, comes back
        // unchanged.
        if (Nullable.GetUnderlyingType(type) is { } underlyingType)
        {
            return underlyingType;
        }

        return type;
    }
}
