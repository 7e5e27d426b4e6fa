/*
 * Keeps the user's settings object in sync with a list of key/value storage values that are held
 * in memory and saved remotely as an encrypted option item. Entering the master password starts a
 * load. The option item is fetched, created empty if missing, loaded into the storage value
 * manager, and copied onto the settings properties marked with StorageValueAttribute. A
 * UserSettingsUpdated notification queues a push in the other direction. Each marked property is
 * serialised to JSON and stored, and then the remote item is updated, or created when fetching it
 * fails. Remote option item updates are decrypted, merged and applied to the settings. Reads,
 * writes and pushes refuse to run while keys are migrating.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Newtonsoft.Json;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Synchronization;
using EvriLix.Core.Helpers;
using EvriLix.Core.Keys;
using EvriLix.Core.Settings;
using EvriLix.Core.TaskRunner;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Attributes;
using EvriLix.Data.Enums;
using EvriLix.Data.Models;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data.Tray.Events;
using EvriLix.Data.Tray.Events.UserSettings;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Infrastructure.Settings
{
    [AppScope(Scope.Global, isCritical: true, appUsing: AppUsing.Tray)]
    public class SettingsUpdater : ISettingsUpdater,
        INotificationHandler<UserSettingsUpdated>,
        INotificationHandler<MasterPasswordEntered>
    {
        private readonly CurrentUser _currentUser;
        private readonly IItemKeyService _itemKeyService;
        private readonly IKeyMigrationStatusService _keyMigrationStatusService;
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly IStorageValueManager _storageValueManager;
        private readonly IKeyChainManager _keyChainManager;
        private readonly IMelranexLogger _logger;

        /// <summary>
        /// Receives PushSettings tasks from AddPushSettingsTask; how queued tasks are scheduled is
        /// up to LastTaskRunner.
        /// </summary>
        private readonly LastTaskRunner _lastTaskRunner = new LastTaskRunner();
        /// <summary>
        /// Each semaphore has one slot and serialises only its own operation, so a retrieval and a
        /// push can still overlap.
        /// </summary>
        private readonly SemaphoreSlim _settingsRetrieveSemaphore = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim _settingsUpdateSemaphore = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim _setingsCreateSemaphore = new SemaphoreSlim(1, 1);

        public SettingsUpdater(
            CurrentUser currentUser,
            IItemKeyService itemKeyService,
            IKeyMigrationStatusService keyMigrationStatusService,
            IUserSettingsManager userSettingsManager,
            IStorageValueManager storageValueManager,
            IKeyChainManager keyChainManager,
            IMelranexLogger logger)
        {
            _currentUser = currentUser;
            _itemKeyService = itemKeyService;
            _keyMigrationStatusService = keyMigrationStatusService;
            _userSettingsManager = userSettingsManager;
            _storageValueManager = storageValueManager;
            _keyChainManager = keyChainManager;
            _logger = logger;

            // Remote changes to the option item arrive through this event for the life of the
            // object.
            _itemKeyService.OptionItemUpdated += UpdateSettingsFromOptionItem;
        }

        public Task Handle(UserSettingsUpdated notification, CancellationToken token)
        {
            // The push is queued rather than run inline, so the notification handler returns at
            // once.
            AddPushSettingsTask();
            return Task.CompletedTask;
        }
        
        public Task Handle(MasterPasswordEntered notification, CancellationToken cancellationToken)
        {
            // Retrieval runs in the background; the handler does not wait for settings to load.
            TaskRunner.Run(RetrieveSettings, cancellationToken);
            return Task.CompletedTask;
        }

        public async Task<Result<StorageValue>> GetStorageValue(string key)
        {
            // Migration is checked first, so even values already loaded are not returned during
            // it.
            if (_keyMigrationStatusService.IsMigrating)
            {
                return Result.Fail<StorageValue>($"Cannot retrieve setting value while migration is in progress....");
            }

            if (!_storageValueManager.ValuesLoaded)
            {
                // Loads lazily on the first read; if retrieval loads nothing, for example because
                // the user has pending organization invites, the lookup below reports not found.
                await RetrieveSettings();
            }

            if (_storageValueManager.TryGetValue(key, out var storageValue))
            {
                return Result.Ok(storageValue);
            }

            return Result.Fail<StorageValue>($"StorageValue with key '{key}' was not found");
        }

        public async Task<Result> AddStorageValue(string key, string value, bool updateRemotely = true)
        {
            if (_keyMigrationStatusService.IsMigrating)
            {
                return Result.Fail($"Cannot add storage value while migration is in progress....");
            }

            try
            {
                // An unloaded manager only logs a warning here and the method continues; a change
                // to a protected key throws and becomes a failed result below.
                _storageValueManager.AddOrUpdateValue(key, value);
                if (updateRemotely)
                {
                    return await UpdateRemotely();
                }

                return Result.Ok();
            }
            catch (Exception e)
            {
                _logger.Error($"Error while adding storage value `{key}`:", e);
                return Result.Fail($"Error while adding storage value `{key}`: {e.Message}");
            }
        }

        public void AddPushSettingsTask()
        {
            // Without a key chain no push is even queued.
            if (!_keyChainManager.IsKeyChainSet())
            {
                return;
            }
            _lastTaskRunner.Push(PushSettings);
        }

        private async Task PushSettings()
        {
            // Checked again when the task runs, because the state can change between queueing and
            // running.
            if (!_keyChainManager.IsKeyChainSecretSet() || _keyMigrationStatusService.IsMigrating)
            {
                return;
            }

            await _settingsUpdateSemaphore.WaitAsync();

            var settingsCopy = _userSettingsManager.GetUserSettings();

            try
            {
                // Only properties marked with StorageValueAttribute are pushed.
                var storageValueProperties = settingsCopy
                    .GetType()
                    .GetProperties()
                    .Where(p => Attribute.IsDefined(p, typeof(StorageValueAttribute)));

                // Each property is written locally with updateRemotely false, so the single call
                // below sends all values in one remote update.
                await UpdateStorageValue(storageValueProperties, settingsCopy);

                await UpdateRemotely();
            }
            catch (Exception e)
            {
                _logger.Error("Failed to add storage value", e);
            }
            finally
            {
                _settingsUpdateSemaphore.Release();
            }
        }

        private async Task UpdateStorageValue(
            System.Collections.Generic.IEnumerable<PropertyInfo> properties, 
            object settings)
        {
            foreach (var prop in properties)
            {
                var key = prop.GetAttribute<StorageValueAttribute>().Key;
                // Values travel as JSON text, for example a bool true becomes "true", and
                // UpdateTarget reads it back through prop.Deserialize.
                var value = JsonConvert.SerializeObject(prop.GetValue(settings));
                // The result is discarded, so a failed key does not stop the remaining properties.
                await AddStorageValue(key, value, updateRemotely: false);
            }
        }

        private async Task<Result> UpdateRemotely()
        {
            if (!_keyChainManager.IsKeyChainSecretSet())
            {
                return Result.Fail();
            }

            var optionItemResult = await _itemKeyService.GetApiOptionItem();
            if (!optionItemResult.Success)
            {
                // A failed fetch is treated as a missing item, and one is created holding every
                // current value.
                return await CreateOptionItemsSequentially(_storageValueManager.GetAllValues());
            }

            // The whole list replaces the item's contents, not just the changed keys.
            return await _itemKeyService.UpdateItem(_storageValueManager.GetAllValues(), optionItemResult.Value.Id);
        }

        /// <summary>
        /// async void event handler: exceptions cannot reach the caller, so all are caught and
        /// logged here.
        /// </summary>
        private async void UpdateSettingsFromOptionItem(object sender, VaultSharableItem optionItem)
        {
            try
            {
                var optionResult = await _itemKeyService.DecryptItem<StorageValue[]>(optionItem);
                if (!optionResult.Success)
                {
                    return;
                }

                // A remote update that arrives before the first load is skipped instead of
                // starting a partial list.
                if (!_storageValueManager.ValuesLoaded)
                {
                    _logger.Warning(
                        "Tried updating settings from option item update. Skipping, since storage value manager is not loaded.");

                    return;
                }

                // Merging goes through the manager's update rules, so a differing protected value
                // throws and is logged below.
                AddOrUpdateValuesStorageValueManager(optionResult);
                await UpdateLocalSettings();
            }
            catch (Exception e)
            {
                _logger.Error("Error while updating settings:", e);
            }
        }

        private async Task RetrieveSettings()
        {
            await _settingsRetrieveSemaphore.WaitAsync();

            try
            {
                // Loads at most once per Clear; users with pending organization invites skip
                // loading altogether.
                if (!_storageValueManager.ValuesLoaded
                    && !(_currentUser?.User?.OrganizationInvites?.Any() is true))
                {
                    var optionResult = await _itemKeyService.GetOptionItem<StorageValue[]>();
                    if (!optionResult.Success)
                    {
                        // A missing item is created empty and fetched once more; if that fetch
                        // also fails, ValuesLoaded stays false and the next read retries.
                        await CreateOptionItemsSequentially(Array.Empty<StorageValue>());
                        optionResult = await _itemKeyService.GetOptionItem<StorageValue[]>();
                    }

                    if (optionResult.Success)
                    {
                        _storageValueManager.Load(optionResult.Value);

                        // GetStorageValue inside UpdateTarget sees ValuesLoaded already true, so
                        // it does not re-enter RetrieveSettings and wait on the semaphore this
                        // method holds.
                        await UpdateLocalSettings();
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error while retrieving settings:", e);
            }
            finally
            {
                _settingsRetrieveSemaphore.Release();
            }
        }

        private async Task<Result> CreateOptionItemsSequentially(StorageValue[] storageValues)
        {
            // Stops UpdateRemotely and RetrieveSettings from creating the option item at the same
            // time.
            using (await _setingsCreateSemaphore.LockAsync())
            {
                return await _itemKeyService.CreateItem(storageValues, _currentUser.User.Uuid, ItemType.Option);
            }
        }

        private void AddOrUpdateValuesStorageValueManager(Result<StorageValue[]> optionResult)
        {
            // Callers check Success first, so Value holds the decrypted array here.
            foreach (var storageValue in optionResult.Value)
            {
                _storageValueManager.AddOrUpdateValue(storageValue.Key, storageValue.Value);
            }
        }

        private async Task UpdateLocalSettings()
        {
            var copy = _userSettingsManager.GetUserSettings();
            try
            {
                var storageValueProperties = copy
                    .GetType()
                    .GetProperties()
                    .Where(p => Attribute.IsDefined(p, typeof(StorageValueAttribute)));

                await UpdateTarget(storageValueProperties, copy);
            }
            catch (Exception e)
            {
                _logger.Error("Failed to save storage value", e);
            }
            finally
            {
                // Save and the retrieved notice run even when copying a property failed.
                await _userSettingsManager.Save();
                _userSettingsManager.UserSettingsRetrieved(_currentUser.User.Id);
            }
        }

        private async Task UpdateTarget(System.Collections.Generic.IEnumerable<PropertyInfo> properties, object target)
        {
            foreach (var prop in properties)
            {
                var key = prop.GetAttribute<StorageValueAttribute>().Key;
                // A missing key or failed read gives an empty string; the property changes only
                // when Deserialize returns true, otherwise it keeps its current value.
                var value = (await GetStorageValue(key)).Value?.Value ?? string.Empty;
                if (prop.Deserialize(value, out var valueObj))
                {
                    prop.SetValue(target, valueObj);
                }
            }
        }

        public void ClearStorageValues()
        {
            // Resets ValuesLoaded as well, so the next read or password entry loads again.
            _storageValueManager.Clear();
        }
    }
}
