/*
 * Wraps the storage-value calls of the API with an in-memory cache. Writes go to the API first,
 * and only the StorageValue the API returns is cached, with or without expiry as the caller
 * chooses. Reads try the cache before the API and convert the stored string into the requested
 * type.
 */
#nullable enable
using System;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Api.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Data.Models;
using EvriLix.Data.Tray.Contracts;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Infrastructure.Settings
{
    public abstract class ApiKeyValueStorageBase
    {
        private readonly IMelranexLogger _logger;
        private readonly IApiClient _apiClient;
        private readonly IKeyValueCache _keyValueCache;

        protected ApiKeyValueStorageBase(IApiClient apiClient, IKeyValueCache keyValueCache, IMelranexLogger logger)
        {
            _apiClient = apiClient;
            _keyValueCache = keyValueCache;
            _logger = logger;
        }

        protected async Task<Result> AddValue(string key, string value, bool isExpiring)
        {
            var valueAddingResult = await _apiClient.AddStorageValue(key, value, CancellationToken.None);
            if (!valueAddingResult.Success)
            {
                _logger.Error($"Failed to set storage value in the API, for key - {key}");
                return valueAddingResult;
            }

            // The cache receives the value the API returned, not the arguments that were passed
            // in.
            AddToCache(valueAddingResult.Value!, isExpiring);
            return valueAddingResult;
        }

        protected async Task<Result> UpdateValue(string key, string value, bool isExpiring)
        {
            var valueUpdateResult = await _apiClient.UpdateStorageValue(key, value, CancellationToken.None);

            if (!valueUpdateResult.Success)
            {
                _logger.Error($"Failed updating storage value in the API, for key - {key}");
                return valueUpdateResult;
            }

            AddToCache(valueUpdateResult.Value!, isExpiring);
            return valueUpdateResult;
        }

        /// <summary>
        /// When nothing is found, default(T) is returned, which is null for the nullable types the
        /// subclass asks for.
        /// </summary>
        protected async Task<T?> GetValue<T>(string key, bool isExpiring)
        {
            var valueFromCache = _keyValueCache.Get(key);
            if (valueFromCache != null)
            {
                // Example: a cached "42" read as int? is converted to int 42 and returned as int?.
                // A non-numeric string makes Convert.ChangeType throw.
                return (T) Convert.ChangeType(valueFromCache.Value, AdjustTargetType(typeof(T)));
            }

            var getValueResult = await _apiClient.GetStorageValue(key, CancellationToken.None);
            // Only Value is checked, so a failed result and a successful one without a value both
            // end in the logged default.
            if (getValueResult.Value == null)
            {
                _logger.Error(
                    $"Failed to get StorageValue from the API for key - {key}, returning default value.");
                return default;
            }

            AddToCache(getValueResult.Value, isExpiring);
            return (T) Convert.ChangeType(getValueResult.Value.Value, AdjustTargetType(typeof(T)));
        }

        protected void ClearKeyValueCache()
        {
            _keyValueCache.Purge();
        }

        private void AddToCache(StorageValue storageValue, bool isExpiring)
        {
            if (isExpiring)
            {
                _keyValueCache.Add(storageValue);
            }
            else
            {
                _keyValueCache.AddNonExpiring(storageValue);
            }
        }

        /// <summary>
        /// Convert.ChangeType cannot target Nullable&lt;T&gt; directly, so int? becomes int, and
        /// non-nullable types pass through unchanged.
        /// </summary>
        private Type AdjustTargetType(Type type)
        {
            var underlyingType = Nullable.GetUnderlyingType(type);
            return underlyingType ?? type;
        }
    }
}
