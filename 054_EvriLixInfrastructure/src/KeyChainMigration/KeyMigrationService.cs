/*
 * Moves a user's keys from the legacy keychain to an identity keychain in three stages: the
 * keychain itself, the container keys of each locker, and the user's stored options together with
 * the cloud and index keys. GetKeysMigrationStatus works out which stages remain and records them
 * in the status service. MigrateLegacyKeys then runs each stage and skips any that the status
 * service marks done. The two keychain fields carry state from one call to the next: they are kept
 * after a failed run, so a retry can reuse the new keychain, and they are cleared only once every
 * stage has succeeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Melranex.SecureData;
using EvriLix.Api.Contracts;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.CloudKeys;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Core.Keys;
using EvriLix.Core.Settings;
using EvriLix.Core.Topics.KeyChainIdentityMigration;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Attributes;
using EvriLix.Data.Config;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;
using EvriLix.Data.Models;
using EvriLix.Data.Tray.Contracts.Cloud;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data.Tray.Enums;
using EvriLix.Data.Tray.Models;
using EvriLix.Infrastructure.Configuration.Interfaces;
using EvriLix.Infrastructure.Contracts;
using EvriLix.Infrastructure.KeyChainMigration.Contracts;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Infrastructure.KeyChainMigration
{
    [AppScope(Scope.PerLifetime)]
    public class KeyMigrationService : IKeyMigrationService
    {
        private readonly IItemKeyService _itemKeyService;
        private readonly IMigrationItemCreateService _migrationItemCreateService;
        private readonly UserKeyService _userKeyService;
        private readonly IConfigurationManager _configurationManager;
        private readonly CurrentUser _currentUser;
        private readonly IApiClient _apiClient;
        private readonly ICloudKeysHealer _cloudKeysHealer;
        private readonly IApiUserKeyService _apiUserKeyService;
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly IKeyChainManager _keyChainManager;
        private readonly IKeyChainCreateService _keyChainCreateService;
        private readonly IKeyChainLockService _keyChainLockService;
        private readonly IKeyChainIdentityMigrationEventsService _keyChainIdentityMigrationEventsService;
        private readonly ICloudLockerStatusService _cloudLockerStatusService;
        private readonly IKeyMigrationStatusService _keyMigrationStatusService;

        /// <summary>
        /// Starts as the keychain loaded from the lock service. MigrateKeyChain moves that keychain
        /// into the legacy slot and replaces this field with the newly generated keychain. After a
        /// fully successful run it is installed and then set back to null.
        /// </summary>
        private UnlockedKeyChain _currentKeyChain;
        /// <summary>
        /// The legacy keychain, used to decrypt the container keys and the cloud and index keys. It
        /// is reset to null whenever the current keychain is reloaded, and is filled again by
        /// MigrateKeyChain or SetOldKeyChain.
        /// </summary>
        private UnlockedKeyChain _oldKeyChain;
        private readonly IMelranexLogger _logger;

        public KeyMigrationService(IItemKeyService itemKeyService,
            IMigrationItemCreateService migrationItemCreateService,
            UserKeyService userKeyService,
            IConfigurationManager configurationManager,
            CurrentUser currentUser,
            IApiClient apiClient,
            ICloudKeysHealer cloudKeysHealer,
            IApiUserKeyService apiUserKeyService,
            IUserSettingsManager userSettingsManager,
            IKeyChainManager keyChainManager,
            IKeyChainCreateService keyChainCreateService,
            IKeyChainLockService keyChainLockService,
            IKeyChainIdentityMigrationEventsService keyChainIdentityMigrationEventsService,
            ICloudLockerStatusService cloudLockerStatusService,
            IKeyMigrationStatusService keyMigrationStatusService,
            IMelranexLogger logger)
        {
            _itemKeyService = itemKeyService;
            _migrationItemCreateService = migrationItemCreateService;
            _userKeyService = userKeyService;
            _configurationManager = configurationManager;
            _currentUser = currentUser;
            _apiClient = apiClient;
            _cloudKeysHealer = cloudKeysHealer;
            _apiUserKeyService = apiUserKeyService;
            _userSettingsManager = userSettingsManager;
            _keyChainManager = keyChainManager;
            _keyChainCreateService = keyChainCreateService;
            _keyChainLockService = keyChainLockService;
            _keyChainIdentityMigrationEventsService = keyChainIdentityMigrationEventsService;
            _cloudLockerStatusService = cloudLockerStatusService;
            _keyMigrationStatusService = keyMigrationStatusService;
            _logger = logger;
        }

        /// <summary>
        /// Any exception, including Version.Parse rejecting a null or malformed version, is logged
        /// and returned as a failed result rather than thrown.
        /// </summary>
        public async Task<Result<AuthStatusForMigration>> GetKeysMigrationStatus(string version)
        {
            try
            {
                bool keychainMigrated = IsKeychainMigrated(version);
                // The && short-circuits, so for version "1.1.0" neither the item service nor the
                // API is queried, and all three flags are stored as false.
                bool containerKeysMigrated = keychainMigrated && await AreContainerKeysMigrated();
                bool optionsMigrated = keychainMigrated && await AreOptionsMigrated();

                // The flags are stored before the status is chosen, so that MigrateLegacyKeys can
                // later skip the stages that are already finished.
                _keyMigrationStatusService.SetMigrationParams(keychainMigrated, containerKeysMigrated,
                    optionsMigrated);

                if (!keychainMigrated)
                {
                    return Result.Ok(new AuthStatusForMigration(AuthenticationStatusEnum.MigratingKeyChain));
                }

                // Once the keychain is done, either remaining stage still pending gives
                // MigratingContainerKeys. Only when both are done is the result built with
                // Undefined and false.
                return !containerKeysMigrated || !optionsMigrated
                    ? Result.Ok(new AuthStatusForMigration(AuthenticationStatusEnum.MigratingContainerKeys))
                    : Result.Ok(new AuthStatusForMigration(AuthenticationStatusEnum.Undefined, false));
            }
            catch (Exception e)
            {
                _logger.Error($"Failed retrieving key migration status", e, MelranexLoggerScope.Keys);
                return Result.Fail<AuthStatusForMigration>(e);
            }
        }

        public async Task<AuthenticationStatusEnum> GetMigrationStatus()
        {
            // The manager's keychain is dereferenced here, outside the try block of
            // GetKeysMigrationStatus. An exception from this line therefore escapes instead of
            // becoming Failed.
            Result<AuthStatusForMigration> migrationStatus =
                await GetKeysMigrationStatus(_keyChainManager.KeyChain.Version);

            if (!migrationStatus.Success)
            {
                return AuthenticationStatusEnum.Failed;
            }

            if (migrationStatus.Value.IsMigrationRequired)
            {
                return migrationStatus.Value.AuthStatus;
            }

            // Reached only when no migration stage is required. The password check then decides
            // between EnterPassword and Completed.
            if (_keyChainLockService.NeedsPassword())
            {
                return AuthenticationStatusEnum.EnterPassword;
            }

            return AuthenticationStatusEnum.Completed;
        }

        public async Task<Result> MigrateLegacyKeys(SecureValue recoveryKey = null)
        {
            // The in-progress flag is set before any work and cleared in the finally block, so it
            // is reset on success, on failure and on an exception alike.
            _keyMigrationStatusService.SetIsMigrating(true);

            try
            {
                // The keychain is reloaded only when its stage is still pending or no keychain is
                // held. After a failed run that already created the new keychain, the retained
                // _currentKeyChain is reused.
                if (!_keyMigrationStatusService.KeychainMigrated || _currentKeyChain == null)
                {
                    _currentKeyChain = _keyChainLockService.GetUnlockedKeyChain();
                    _oldKeyChain = null;
                }

                // A keychain failure stops the run before any container or option work, because
                // both later stages need _oldKeyChain and the new _currentKeyChain.
                Result keyChainCreation = await MigrateKeyChain(recoveryKey);
                if (!keyChainCreation.Success)
                {
                    _logger.Error($"Failed to migrate legacy keys: {keyChainCreation.Error}", null,
                        MelranexLoggerScope.Keys);
                    _keyChainIdentityMigrationEventsService.KeyChainMigrationFailure();
                    return Result.Fail(string.Empty);
                }

                Result containerKeysCreation = await MigrateContainerKeys();
                // This runs even when the container stage has failed, so each failing stage raises
                // its own failure event below.
                Result<Guid> storageValuesCreation = await MigrateStorageValues(_currentKeyChain, _oldKeyChain);

                if (containerKeysCreation.Success && storageValuesCreation.Success)
                {
                    // On full success the old keychain is dropped from the manager, and the new
                    // one is installed and unlocked before the user's cloud locker path and
                    // settings are set up.
                    _keyChainManager.ClearKeyChain();
                    _keyChainLockService.SetKeyChainAndUnlock(_currentKeyChain);

                    if (_currentUser?.User != null)
                    {
                        SettingsManager.SetCloudLockerPath(_currentUser.User.Id);
                        await _userSettingsManager.LoadUserSettings(_currentUser.User.Id);
                    }

                    // Marks all three stages done and forgets both keychains, so the next run
                    // starts by reloading.
                    _keyMigrationStatusService.SetMigrationParams(true, true, true);
                    _currentKeyChain = null;
                    _oldKeyChain = null;
                    // The value passed is the user's UUID, returned by MigrateStorageValues; the
                    // options item was created under that same id.
                    await _itemKeyService.UpdateItemFromApi(storageValuesCreation.Value);

                    return Result.Ok();
                }

                if (!containerKeysCreation.Success)
                {
                    _keyChainIdentityMigrationEventsService.ContainerKeyMigrationFailure();
                }

                if (!storageValuesCreation.Success)
                {
                    _keyChainIdentityMigrationEventsService.StorageValueMigrationFailure();
                }
            }
            catch (Exception e)
            {
                _logger.Error("Failed to migrate keys to identity", e, MelranexLoggerScope.Keys);
                return Result.Fail(e);
            }
            finally
            {
                _keyMigrationStatusService.SetIsMigrating(false);
            }

            // Reached only when a later stage failed without throwing. The keychain fields stay
            // set so that a retry can reuse them.
            _logger.Error("Failed to migrate keys to identity", null, MelranexLoggerScope.Keys);
            return Result.Fail(string.Empty);
        }

        /// <summary>
        /// Loads the current name of each non-provider locker (i.e. the displayed name, which may differ from the folder name).
        /// </summary>
        /// <returns>A dictionary from the locker's GUID to its current name.</returns>
        private Dictionary<Guid, string> GetCloudLockersNames()
        {
            Dictionary<Guid, string> names = new Dictionary<Guid, string>();

            // Lockers are searched under the default cloud locker root, in a folder named after
            // the user id. A user without that folder gets an empty map, and each locker then
            // falls back to its GUID as its name.
            string cloudLockerPath = IO.PathCombine(
                PathConstants.DefaultCloudLockerPath,
                _currentUser.User.Id.ToString());

            if (!IO.DirectoryExists(cloudLockerPath))
            {
                return names;
            }

            // The search is recursive and matches any folder whose name ends in .locker.
            string[] lockerPaths = Directory.GetDirectories(cloudLockerPath, "*.locker", SearchOption.AllDirectories);

            foreach (string path in lockerPaths)
            {
                try
                {
                    // The folder name can't include any of the `:"/\|?*` characters. If the folder name was editted to include any
                    // of those, Evrilix will keep the original folder name, but the displayed/visible container name can be anything.
                    // Therefore, we need to read the displayed name and assign it to the container.
                    string[] lockerPathParts = path.Split(Path.DirectorySeparatorChar);
                    // The GUID comes from the parent folder's name. For a path ending in
                    // <guid>/Work.locker, index Length - 2 is <guid>. A parent name that is not a
                    // GUID throws; the error is logged and only that locker is skipped.
                    Guid lockerGuid = Guid.Parse(lockerPathParts[lockerPathParts.Length - 2]);

                    // If the same GUID is found twice, the name from the last path found is kept.
                    names[lockerGuid] = LockerContainerPath.GetUnextendedName(path);
                }
                catch (Exception e)
                {
                    _logger.Error(
                        $"Failed to parse locker information from the path during the migration to I&I. Path: {path}",
                        e,
                        MelranexLoggerScope.Keys);
                }
            }

            return names;
        }

        /// <summary>
        /// When the keychain stage is already done, only the legacy keychain needs restoring, from
        /// the API. Otherwise a recovery key is required, and the new keychain is generated from
        /// it.
        /// </summary>
        private async Task<Result> MigrateKeyChain(SecureValue recoveryKey)
        {
            if (_keyMigrationStatusService.KeychainMigrated)
            {
                return await SetOldKeyChain();
            }

            if (recoveryKey == null)
            {
                // Without a recovery key the stage fails with an empty error. MigrateLegacyKeys
                // logs this and reports it as a keychain migration failure.
                return Result.Fail(string.Empty);
            }

            // The loaded keychain is unlocked into the legacy slot first. Only then is the field
            // replaced by a new keychain generated from the recovery key for the current user.
            _oldKeyChain = _keyChainLockService.UnlockKeyChain(_currentKeyChain);
            _currentKeyChain = _keyChainCreateService.GenerateNewKeyChainForMigration(recoveryKey, _currentUser.User);

            Result createResult = await _userKeyService.Create(_currentKeyChain);
            if (createResult.Success)
            {
                // Only the keychain flag changes. The other two flags are passed through
                // unchanged, because SetMigrationParams overwrites all three.
                _keyMigrationStatusService.SetMigrationParams(true, _keyMigrationStatusService.ContainerKeysMigrated,
                    _keyMigrationStatusService.OptionsMigrated);
            }

            // If creation fails, the keychain flag stays false, but the fields still hold both
            // keychains.
            return createResult;
        }

        private async Task<Result> SetOldKeyChain()
        {
            using CancellationTokenSource cts = new CancellationTokenSource(Constants.ShortTimeoutTime);
            // The token source times out after Constants.ShortTimeoutTime and is disposed when the
            // method returns, through the using declaration.
            Result<UserKeyChain> legacyUserKeychain = await _apiUserKeyService.GetLegacyUserKeychains(cts.Token);
            if (!legacyUserKeychain.Success)
            {
                return Result.Fail(string.Empty);
            }

            // Both keychains are unlocked here: the legacy one fetched from the API, and the
            // current one, which has already been migrated.
            _oldKeyChain = _keyChainLockService.UnlockKeyChain(legacyUserKeychain.Value);
            _currentKeyChain = _keyChainLockService.UnlockKeyChain(_currentKeyChain);

            return Result.Ok();
        }

        private async Task<Result> MigrateContainerKeys()
        {
            if (_keyMigrationStatusService.ContainerKeysMigrated)
            {
                return Result.Ok();
            }

            Result<ItemContainerKeys[]> containerKeysResult = await GetAllContainerKeys(_oldKeyChain);
            // Comparing ?.Success with true treats a null result the same as a failed one.
            if (containerKeysResult?.Success != true)
            {
                return Result.Fail(string.Empty);
            }

            // We can have 0 lockers
            if (containerKeysResult.Value.Length == 0)
            {
                return Result.Ok();
            }

            ItemContainerKeys[] containerKeys = containerKeysResult.Value;

            Result statusesUpdate = await SetCloudLockerShardUrls(containerKeys);
            if (!statusesUpdate.Success)
            {
                // A failed shard lookup is returned unchanged, so no container item is created.
                return statusesUpdate;
            }

            // IMPORTANT: This is explicitly done after the lockers have been associated with the correct shards.
            // We need to store the shard identity within the locker model
            return await _migrationItemCreateService.MigrateContainers(containerKeys, _currentKeyChain);
        }

        /// <summary>
        /// Determines the shard the lockers are at by querying RalveRia.
        /// </summary>
        private async Task<Result> SetCloudLockerShardUrls(ItemContainerKeys[] containerKeys)
        {
            // A single request covers the GUID of every locker.
            Result<Dictionary<Guid, RalveRiaLockerRemoteStatus>> remoteStatusesResult =
                await _cloudLockerStatusService.GetLockerRemoteStatuses(
                    containerKeys.SelectToArray(l => l.Guid));

            if (!remoteStatusesResult.Success)
            {
                _logger.Error(
                    "Failed to fetch remote locker statuses from RalveRia during the migration to I&I",
                    null,
                    MelranexLoggerScope.Keys);

                return remoteStatusesResult;
            }

            Dictionary<Guid, RalveRiaLockerRemoteStatus> remoteStatuses = remoteStatusesResult.Value;
            Dictionary<Guid, string> cloudLockerNames = GetCloudLockersNames();

            foreach (ItemContainerKeys containerKey in containerKeys)
            {
                // If we failed to update the shard, we also don't want to update the locker name.
                if (remoteStatuses.TryGetValue(containerKey.Guid, out RalveRiaLockerRemoteStatus status) &&
                    status == RalveRiaLockerRemoteStatus.Success)
                {
                    // Only lockers the remote service reports as Success get the user's cloud URI
                    // as their shard URL and a name. All other lockers keep their values but are
                    // still passed to MigrateContainers.
                    containerKey.ShardUrl = _currentUser.User.CloudUri;

                    // If no displayed name was found on disk, the GUID string is used as the
                    // locker name.
                    containerKey.LockerName = cloudLockerNames.TryGetValue(containerKey.Guid, out string displayedName)
                        ? displayedName
                        : containerKey.Guid.ToString();
                }
            }

            return Result.Ok();
        }

        /// <summary>
        /// All-or-nothing: the first container key that fails to decrypt with the legacy keychain
        /// is logged and fails the whole result, so no partial list is returned. A user with no
        /// container GUIDs gets an empty array.
        /// </summary>
        private async Task<Result<ItemContainerKeys[]>> GetAllContainerKeys(UnlockedKeyChain oldKeyChain)
        {
            List<ItemContainerKeys> containerKeys = new List<ItemContainerKeys>();

            ContainerGuids[] guids = (await _configurationManager.GetUserContainerGuids(oldKeyChain)).Value;

            foreach (ContainerGuids key in guids)
            {
                Result<ItemContainerKeys> containerKey = await _configurationManager.GetDecryptedContainerKey(key,
                    oldKeyChain);
                if (!containerKey.Success)
                {
                    _logger.Error(
                        $"Failed to decrypt container keys during migrations: {containerKey.Error}",
                        null,
                        MelranexLoggerScope.Keys);
                    return Result.Fail<ItemContainerKeys[]>(string.Empty);
                }

                containerKeys.Add(containerKey.Value);
            }

            return Result.Ok(containerKeys.ToArray());
        }

        /// <summary>
        /// Returns the user's UUID on both success paths, since the options item is created under
        /// that id. When the options stage is already done, nothing is read or written.
        /// </summary>
        public async Task<Result<Guid>> MigrateStorageValues(
            UnlockedKeyChain keyChain,
            UnlockedKeyChain oldKeyChain)
        {
            if (_keyMigrationStatusService.OptionsMigrated)
            {
                return Result.Ok(_currentUser.User.Uuid);
            }

            IList<StorageValue> storageValues = await GetAllStorageValues(oldKeyChain);

            Result createResult = await _migrationItemCreateService.MigrateItem(
                storageValues,
                _currentUser.User.Uuid,
                keyChain,
                ItemType.UserAccount);

            // A null result counts as a failure, and in that case the error passed on is null as
            // well.
            if (createResult?.Success != true)
            {
                return Result.Fail<Guid>(createResult?.Error);
            }

            return Result.Ok(_currentUser.User.Uuid);
        }

        /// <summary>
        /// Collects the plain settings values named by StorageValue attributes, plus the decrypted
        /// cloud and index keys. A value that cannot be fetched is left out instead of failing the
        /// whole collection.
        /// </summary>
        private async Task<IList<StorageValue>> GetAllStorageValues(UnlockedKeyChain oldKeyChain)
        {
            IList<StorageValue> storageValues = new List<StorageValue>();

            // Takes the public properties of UserSettings that carry StorageValueAttribute. Each
            // attribute's Key names the value fetched from the API.
            List<PropertyInfo> properties = typeof(UserSettings)
                .GetProperties()
                .Where(p => Attribute.IsDefined(p, typeof(StorageValueAttribute)))
                .ToList();

            foreach (PropertyInfo property in properties)
            {
                string key = property.GetAttribute<StorageValueAttribute>().Key;

                Result<StorageValue> storageValue = await GetStorageValue(key);

                if (storageValue.Success)
                {
                    storageValues.Add(storageValue.Value);
                }
            }

            // These two values are decrypted with the legacy keychain before they join the list;
            // the settings values above are taken as fetched.
            Result<StorageValue> cloudKeys = await GetStorageValueDecrypted("cloud_keys", oldKeyChain);
            Result<StorageValue> indexKeys = await GetStorageValueDecrypted("index_keys", oldKeyChain);

            if (cloudKeys.Success)
            {
                storageValues.Add(cloudKeys.Value);
                // The cloud keys are also stored again under the identity keychain. A failure
                // there is only logged and does not drop the value from the list.
                await StoreCloudKeysWithIdentity(cloudKeys);
            }

            if (indexKeys.Success)
            {
                storageValues.Add(indexKeys.Value);
            }

            return storageValues;
        }

        private async Task<Result<StorageValue>> GetStorageValue(string key)
        {
            Result<StorageValue> response = await _apiClient.GetStorageValue(key);

            return response;
        }

        private async Task<Result<StorageValue>> GetStorageValueDecrypted(string key, UnlockedKeyChain oldKeyChain)
        {
            Result<StorageValue> cryptedStorageValue = await GetStorageValue(key);

            // A missing, empty or whitespace value is returned exactly as fetched, whether the
            // fetch succeeded or failed, because there is nothing to decrypt.
            if (string.IsNullOrWhiteSpace(cryptedStorageValue.Value?.Value))
            {
                return cryptedStorageValue;
            }

            StorageValue storageValue = new StorageValue(cryptedStorageValue.Value);

            // This failure is only a starting value; the decrypt result below always replaces it.
            Result<byte[]> decryptedStorageValue = Result.Fail<byte[]>(string.Empty);
            // The secret bytes exist only for the decrypt call and are disposed at the end of the
            // using block. Convert.FromBase64String throws on text that is not base64, and that
            // exception escapes this method.
            using (SecureByteArray secretKey = oldKeyChain.GetSecretBytes())
            {
                decryptedStorageValue = MySodium.SealDecrypt(
                    Convert.FromBase64String(storageValue.Value),
                    secretKey.Buffer,
                    oldKeyChain.PublicKey);
            }

            // If decryption fails, a failure is returned instead of the still-encrypted value.
            if (!decryptedStorageValue.Success)
            {
                return Result.Fail<StorageValue>(string.Empty);
            }

            // The decrypted bytes are turned back into a string and replace the encrypted value.
            storageValue.Value = decryptedStorageValue.Value.ToStringValue();
            return Result.Ok(storageValue);
        }

        private async Task StoreCloudKeysWithIdentity(Result<StorageValue> cloudKeys)
        {
            // Not handling the result as it is not critical that this completes
            try
            {
                await _cloudKeysHealer.EncryptKeysWithIdentityKeyChainAndStore(cloudKeys.Value.Value);
            }
            catch (Exception e)
            {
                _logger.Error(
                    "Failed storing cloud keys with identity. Leaving it for the healer.",
                    e,
                    MelranexLoggerScope.Keys);
            }
        }

        public bool IsKeychainMigrated(string version)
        {
            // Version compares numbers part by part. So "1.10.0" counts as migrated, while "1.2"
            // does not, because its missing build part ranks below 0.
            Version currentVersion = Version.Parse(version);
            Version identityMigrationVersion = Version.Parse("1.2.0");
            return currentVersion >= identityMigrationVersion;
        }

        public async Task<bool> AreContainerKeysMigrated()
        {
            // Container items that already exist count as migrated.
            if (await _itemKeyService.ItemsOfTypeExist(ItemType.Container))
            {
                return true;
            }

            Result<uint> result = await _apiClient.GetContainerGuidCount();
            // With no container items, the API count decides: zero means there is nothing to
            // migrate, and a failed count request is also reported as migrated.
            return !result.Success || result.Value == 0;
        }

        public async Task<bool> AreOptionsMigrated()
        {
            bool result = await _itemKeyService.ItemsOfTypeExist(ItemType.UserAccount);

            if (!result)
            {
                // With no UserAccount item, a failed fetch of cloud_keys counts as migrated. The
                // options stage is pending only while that value can be read.
                result = !(await GetStorageValue("cloud_keys")).Success;
            }

            return result;
        }
    }
}
