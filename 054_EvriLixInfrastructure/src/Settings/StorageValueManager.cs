/*
 * Holds the settings as an in-memory list of key/value pairs, with protected keys whose values are
 * frozen once they are added. The first Load adds values as given; later loads merge them.
 * Single-value writes are ignored until a load has happened. Values for protected keys are also
 * copied into a separate dictionary. Changing one throws, and GetAllValues checks the list against
 * those copies before returning, throwing on any difference.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using EvriLix.Core.Extensions;
using EvriLix.Data.Exceptions;
using EvriLix.Data.Models;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Infrastructure.Settings
{
    [AppScope(Scope.Global, isCritical: true, appUsing: AppUsing.Tray)]
    [DebuggerDisplay("{_storageValues}")]
    public class StorageValueManager : IStorageValueManager
    {
        /// <summary>
        /// Keys listed here become read-only once first added.
        /// </summary>
        private static readonly string[] PROTECTED_VALUES =
        {
            "cloud_keys"
        };

        private readonly IMelranexLogger _logger;
        /// <summary>
        /// Lookups scan this list, and the first entry with a matching key wins.
        /// </summary>
        private readonly List<StorageValue> _storageValues;
        /// <summary>
        /// Holds each protected value as it was when added; ValidateStoredProtectedValues compares
        /// the list against these strings.
        /// </summary>
        private readonly Dictionary<string, string> _protectedValues;

        public bool ValuesLoaded { get; private set; }

        public StorageValueManager(IMelranexLogger logger)
        {
            _storageValues = new List<StorageValue>();
            _protectedValues = new Dictionary<string, string>();
            _logger = logger;
        }

        public void Load(StorageValue[] values)
        {
            // A second load merges through the update path, so protected keys are enforced.
            if (ValuesLoaded)
            {
                AddOrUpdateValues(values);
                return;
            }

            // The first load appends without checking for duplicates; a repeated protected key
            // makes the dictionary Add throw.
            AddNewValues(values);
            ValuesLoaded = true;
        }

        public void Clear()
        {
            _storageValues.Clear();
            _protectedValues.Clear();
            ValuesLoaded = false;
        }

        public StorageValue[] GetAllValues()
        {
            ValidateStoredProtectedValues();
            // The array is new, but its elements are the same StorageValue objects held in the
            // list.
            return _storageValues.ToArray();
        }

        public bool TryGetValue(string key, out StorageValue value)
        {
            // string == compares ordinally, so keys are case-sensitive.
            foreach (var storageValue in _storageValues)
            {
                if (storageValue.Key != key)
                {
                    continue;
                }

                value = storageValue;
                return true;
            }

            value = null;
            return false;
        }

        public void AddOrUpdateValue(string key, string value)
        {
            // Before a load, writes are dropped with only a warning.
            if (!ValuesLoaded)
            {
                _logger.Warning($"Tried updating storage value '{key}', but StorageValueManager is not loaded.");
                return;
            }

            AddOrUpdateValue(new StorageValue { Key = key, Value = value });
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void AddOrUpdateValues(StorageValue[] newValues)
        {
            newValues.ForEach(AddOrUpdateValue);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void AddNewValues(StorageValue[] newValues)
        {
            newValues.ForEach(AddValue);
        }

        private void AddOrUpdateValue(StorageValue value)
        {
            if (TryGetValue(value.Key, out var storageValue))
            {
                UpdateValue(storageValue, value.Value);
                return;
            }

            AddValue(value);
        }

        private void AddValue(StorageValue newValue)
        {
            _storageValues.Add(newValue);
            if (IsProtected(newValue))
            {
                // Dictionary.Add throws if this protected key was already recorded.
                _protectedValues.Add(newValue.Key, newValue.Value);
            }
        }

        private void UpdateValue(StorageValue storageValue, string newValue)
        {
            // Writing an unchanged value returns early, so resending a protected key with its same
            // value is allowed.
            if (storageValue.Value == newValue)
            {
                return;
            }

            if (IsProtected(storageValue))
            {
                // Any different value for a protected key throws instead of being written.
                throw new StorageValueException($"Cannot modify a protected value `{storageValue.Key}`!");
            }

            storageValue.Value = newValue;
        }

        private static bool IsProtected(string key)
        {
            return Array.IndexOf(PROTECTED_VALUES, key) != -1;
        }
        
        private static bool IsProtected(StorageValue storageValue)
        {
            return Array.IndexOf(PROTECTED_VALUES, storageValue.Key) != -1;
        }

        private void ValidateStoredProtectedValues()
        {
            // With nothing protected recorded, the scan is skipped.
            if (_protectedValues.Count < 1)
            {
                return;
            }

            foreach (var storageValue in _storageValues)
            {
                if (!_protectedValues.ContainsKey(storageValue.Key))
                {
                    continue;
                }

                // Catches edits made directly on a shared StorageValue object; for example,
                // "cloud_keys" recorded as "A" and later set to "B" throws here.
                if (_protectedValues[storageValue.Key] != storageValue.Value)
                {
                    throw new StorageValueException($"One or more protected keys have been modified: `{storageValue.Key}`!");
                }
            }
        }
    }
}
