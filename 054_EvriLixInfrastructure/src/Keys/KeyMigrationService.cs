/*
 * Moves a legacy user's keychain, container keys and stored settings into a newer item-based
 * store, and reports how far that move has progressed. GetKeysMigrationStatus derives three flags
 * from the version string and from which items already exist, and stores them. MigrateLegacyKeys
 * then runs the keychain, container-key and storage-value steps in that order. Each step skips
 * itself when its flag is already set. Between steps, the new and legacy keychains are held in two
 * fields, and both are cleared only after full success. The flags default to false, so without a
 * prior status check the migration starts from the keychain step and needs a recovery key.
 */
using EvriLix.Api;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Crypto;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Keys;
using EvriLix.Core.Models;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Attributes;
using EvriLix.Data.Config;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;
using EvriLix.Data.Models;
using EvriLix.Infrastructure.Config;
using EvriLix.Logging;
using EvriLix.SystemBase.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Infrastructure.Keys
{
    /// <summary>
    /// Migration flags and both keychain fields are instance state shared between the status check
    /// and later migration calls.
    /// </summary>
    [AppScope(Scope.Singleton)]
    public class KeyMigrationService : IKeyMigrationService
    {
        private readonly Logging.Interfaces.IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

        private readonly IItemKeyService _itemKeyService;
        private readonly UserKeyService _userKeyService;
        private readonly ConfigurationManager _configurationManager;
        private readonly CurrentUser _currentUser;
        private readonly ApiClient _apiClient;
        private readonly IApiUserKeyService _apiUserKeyService;

        /// <summary>
        /// The keychain that migrated data is written under: the user's keychain at first, replaced
        /// by a newly generated one when the keychain step runs.
        /// </summary>
        private UserKeyChain _currentKeyChain = null!;
        /// <summary>
        /// The legacy keychain used to read container keys and storage values: either the previous
        /// current keychain or one fetched from the API.
        /// </summary>
        private UserKeyChain _oldKeyChain = null!;

        /// <summary>
        /// Only the keychain step sets one of these flags on its own; all three are otherwise set
        /// together by SetMigrationParams.
        /// </summary>
        public bool KeychainMigrated { get; private set; }
        public bool ContainerKeysMigrated { get; private set; }
        public bool OptionsMigrated { get; private set; }
        /// <summary>
        /// True for the whole of MigrateLegacyKeys; the finally block resets it on every exit path.
        /// </summary>
        public bool IsMigrating { get; private set; }

        public KeyMigrationService(IItemKeyService itemKeyService, UserKeyService userKeyService,
            ConfigurationManager configurationManager, CurrentUser currentUser,
            ApiClient apiClient, IApiUserKeyService apiUserKeyService)
        {
            _itemKeyService = itemKeyService;
            _userKeyService = userKeyService;
            _configurationManager = configurationManager;
            _currentUser = currentUser;
            _apiClient = apiClient;
            _apiUserKeyService = apiUserKeyService;
        }

        public async Task<Result<AuthStatusForMigration>> GetKeysMigrationStatus(string version)
        {
            try
            {
                var isKeychainMigrated = IsKeychainMigrated(version);
                // The && short-circuits, so both follow-up checks run only for a migrated keychain
                // and are otherwise false.
                var isIdentityMigrated = isKeychainMigrated && (await AreContainerKeysMigrated());
                var areOptionsMigrated = isKeychainMigrated && (await AreOptionsMigrated());
                SetMigrationParams(isKeychainMigrated, isIdentityMigrated, areOptionsMigrated);

                if (!isKeychainMigrated)
                    return Result.Ok(new AuthStatusForMigration(AuthenticationStatusEnum.MigrationRequired, true));

                // Example: version "1.2.0" with container-key items present but no settings items
                // gives IdentityMigrationRequired.
                if (isKeychainMigrated && (!isIdentityMigrated || !areOptionsMigrated))
                    return Result.Ok(new AuthStatusForMigration(AuthenticationStatusEnum.IdentityMigrationRequired, true));

                // Unknown paired with false means nothing is left to migrate; GetMigrationStatus
                // then decides from the password state.
                return Result.Ok(new AuthStatusForMigration(AuthenticationStatusEnum.Unknown, false));
            }
            catch (Exception ex)
            {
                _logger.Error("Failed retrieving key migration status", ex);
                // An exception in any check, including a null version, becomes a failed result
                // rather than propagating.
                return Result.Fail<AuthStatusForMigration>(ex);
            }
        }

        public async Task<AuthenticationStatusEnum> GetMigrationStatus(string version)
        {
            var migrationStatusResult = await GetKeysMigrationStatus(version);
            // A failed status lookup is reported as a global service error, not as a migration
            // state.
            if (!migrationStatusResult.Success)
                return AuthenticationStatusEnum.GlobalServiceError;

            if (migrationStatusResult.Value.IsMigrationRequired)
                return migrationStatusResult.Value.AuthStatus;

            // Once migration is complete, a user who still needs a password must authenticate
            // before login counts as successful.
            if (_currentUser.NeedsPassword)
                return AuthenticationStatusEnum.AuthenticationRequired;

            return AuthenticationStatusEnum.LoginSuccessful;
        }

        public async Task<Result> MigrateLegacyKeys(SecureValue? recoveryKey = null)
        {
            IsMigrating = true;
            try
            {
                // The held keychains survive a retry only if the keychain step already succeeded;
                // otherwise both are reset from the user so a failed attempt leaves nothing stale.
                if (!KeychainMigrated || _currentKeyChain == null)
                {
                    _currentKeyChain = _currentUser.KeyChain;
                    _oldKeyChain = null!;
                }

                var keychainCreation = await MigrateKeyChain(recoveryKey);
                if (!keychainCreation.Success)
                {
                    _logger.Error(keychainCreation.Error!);

                    AnalyticsTriggers.FireEvent(AnalyticsCategory.LEGACY_USER, AnalyticsAction.MIGRATE_KEYS_FAILED);
                    // The keychain step must succeed before anything else runs, because both later
                    // steps need both keychains.
                    return Result.Fail(string.Empty);
                }

                // Both remaining steps run even if the first fails, so each failure fires its own
                // analytics event.
                var containerKeysCreation = await MigrateContainerKeys();
                var storageValues = await MigrateStorageValues(_currentKeyChain, _oldKeyChain);
                if (containerKeysCreation.Success && storageValues.Success)
                {
                    // Only after both steps succeed is the user's keychain swapped for the new one
                    // and the settings reloaded from it.
                    _currentUser.ClearKeyChain();
                    _currentUser.SetKeyChain(_currentKeyChain);
                    _currentUser.LoadUserSettings();

                    SetMigrationParams(true, true, true);
                    _currentKeyChain = null!;
                    _oldKeyChain = null!;
                    return Result.Ok();
                }

                // The container and options flags stay unchanged here, so a retry repeats both
                // steps while reusing the held keychains.
                if (!containerKeysCreation.Success)
                {
                    AnalyticsTriggers.FireEvent(AnalyticsCategory.LEGACY_USER, AnalyticsAction.MIGRATE_CONTAINERS_FAILED);
                }
                if (!storageValues.Success)
                {
                    AnalyticsTriggers.FireEvent(AnalyticsCategory.LEGACY_USER, AnalyticsAction.MIGRATE_OPTIONS_FAILED);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to migrate keys to identity", ex);
                return Result.Fail(ex);
            }
            finally
            {
                IsMigrating = false;
            }

            // Reached only when one of the two later steps returned a failure.
            _logger.Error("Failed to migrate keys to identity");
            return Result.Fail(string.Empty);
        }

        private async Task<Result> MigrateKeyChain(SecureValue? recoveryKey)
        {
            // For an already migrated keychain, only the legacy keychain needs loading from the
            // API.
            if (KeychainMigrated)
                return await SetOldKeyChain();

            // Generating a new keychain requires the recovery key, so a first migration without
            // one fails at once.
            if (recoveryKey == null)
                return Result.Fail(string.Empty);

            // The current keychain becomes the legacy one, and the keychain returned by SetSecret
            // is the one kept.
            _oldKeyChain = _currentKeyChain;
            _oldKeyChain = _currentUser.SetSecret(_oldKeyChain);

            _currentKeyChain = await _currentUser.GenereteNewKeyChainForMigration(recoveryKey);
            var keychainCreation = await _userKeyService.Create(_currentKeyChain);
            if(!keychainCreation.Success)
                return Result.Fail(string.Empty);

            // The flag is set only after the new keychain has been stored, so a failed Create
            // leaves it false and the next attempt resets both fields.
            KeychainMigrated = true;
            return Result.Ok();
        }

        private async Task<Result> SetOldKeyChain()
        {
            // The legacy keychain request is cancelled once Constants.ShortTimeoutTime elapses.
            using var cts = new CancellationTokenSource(Constants.ShortTimeoutTime);
            var oldKeyChainResult = await _apiUserKeyService.GetLegacyUserKeychains(cts.Token);
            if (!oldKeyChainResult.Success)
                return Result.Fail(string.Empty);

            _oldKeyChain = oldKeyChainResult.Value;
            _oldKeyChain = _currentUser.SetSecret(_oldKeyChain);
            // Both keychains go through SetSecret here, matching the first-migration path, which
            // does this only for the legacy keychain.
            _currentKeyChain = _currentUser.SetSecret(_currentKeyChain);
            return Result.Ok();
        }

        private async Task<Result> MigrateContainerKeys()
        {
            if (ContainerKeysMigrated)
                return Result.Ok();

            var allContainerKeysResult = await GetAllContainerKeys(_oldKeyChain);
            // A null result is treated the same as a failed one.
            if (allContainerKeysResult?.Success != true)
                return Result.Fail(string.Empty);

            // A user with no containers counts as migrated without any items being created.
            if (allContainerKeysResult.Value.Count == 0)
                return Result.Ok();

            // The recents list is copied to an array before iteration. Each recent whose LockerId
            // matches a decrypted container Guid supplies the locker name, and cloud lockers also
            // get the user's cloud URI. Unmatched entries on either side are left as they are.
            foreach (var recent in _currentUser.Settings.Recents.ToArray())
            {
                var containerKeys = allContainerKeysResult.Value.FirstOrDefault(ck => ck.Guid.Equals(recent.LockerId));
                if (containerKeys is null)
                    continue;

                containerKeys.LockerName = recent.ContainerNameUnextended;
                if (recent.IsCloudLocker)
                    containerKeys.ShardUrl = _currentUser.User.CloudUri;
            }

            // Every container key, enriched or not, is written under the new keychain.
            return await _itemKeyService.CreateItemsForContainerKeys(allContainerKeysResult.Value, _currentKeyChain);
        }

        private void SetMigrationParams(bool keychainMigrated, bool containerKeysMigrated, bool optionsMigrated)
        {
            KeychainMigrated = keychainMigrated;
            ContainerKeysMigrated = containerKeysMigrated;
            OptionsMigrated = optionsMigrated;
        }

        private async Task<Result<IList<ItemContainerKeys>>> GetAllContainerKeys(UserKeyChain oldKeyChain)
        {
            IList<ItemContainerKeys> containerKeys = new List<ItemContainerKeys>();
            // Container GUIDs are listed with the legacy keychain, because the entries to decrypt
            // belong to it.
            var containerGuids = (await _configurationManager.GetUserContainerGuids(oldKeyChain)).Value!;
            foreach (var containerGuid in containerGuids)
            {
                var containerKeysDecryptionResult = await _configurationManager.DecryptContainerKey(containerGuid, oldKeyChain);
                if (!containerKeysDecryptionResult.Success)
                {
                    _logger.Error("Failed to decrypt container keys during migrations");
                    // A single failed decryption discards the whole list, so container keys are
                    // never migrated partially.
                    return Result.Fail<IList<ItemContainerKeys>>(string.Empty);
                }

                containerKeys.Add(containerKeysDecryptionResult.Value!);
            }

            return Result.Ok(containerKeys);
        }

        public async Task<Result<List<StorageValue>>> MigrateStorageValues(UserKeyChain keyChain, UserKeyChain oldKeyChain)
        {
            // Already migrated options return an empty list as success, without fetching anything.
            if (OptionsMigrated)
                return Result.Ok(new List<StorageValue>());

            var storageValues = await GetAllStorageValues(oldKeyChain);
            // All collected values are stored together as one UserSettings item under the new
            // keychain, tied to the user's Uuid.
            var itemCreationResult = await _itemKeyService.CreateItem(storageValues, keyChain, _currentUser.User.Uuid, ItemType.UserSettings);
            // A null creation result fails with a null error.
            if (itemCreationResult?.Success != true)
                return Result.Fail<List<StorageValue>>(itemCreationResult?.Error);

            return Result.Ok(storageValues.ToList());
        }

        private async Task<IList<StorageValue>> GetAllStorageValues(UserKeyChain oldKeyChain)
        {
            var storageValues = new List<StorageValue>();

            // Setting keys are found by reflection: public properties of GlobalSettings, then of
            // UserSettings, that carry StorageValueAttribute.
            var userVariables = typeof(GlobalSettings).GetProperties()
                .Where(p => Attribute.IsDefined(p, typeof(StorageValueAttribute)))
                .ToList();
            userVariables.AddRange(typeof(UserSettings).GetProperties()
                .Where(p => Attribute.IsDefined(p, typeof(StorageValueAttribute)))
                .ToList());

            foreach(var userVariable in userVariables)
            {
                var key = userVariable.GetAttribute<StorageValueAttribute>()!.Key;
                var oldValue = await GetStorageValue(key);
                // A key whose fetch fails is skipped silently, so a missing setting does not stop
                // the migration.
                if (!oldValue.Success)
                    continue;

                storageValues.Add(oldValue.Value!);
            }

            // These two values are fetched by fixed keys rather than by attribute and are
            // decrypted with the legacy keychain. Each is added only when fetching and decryption
            // both succeed.
            var cloudKeysResult = await GetStorageValueDecrypted("cloud_keys", oldKeyChain);
            var indexKeysResult = await GetStorageValueDecrypted("index_keys", oldKeyChain);
            if(cloudKeysResult.Success)
                storageValues.Add(cloudKeysResult.Value!);

            if (indexKeysResult.Success)
                storageValues.Add(indexKeysResult.Value!);

            return storageValues;
        }

        private async Task<Result<StorageValue>> GetStorageValue(string key)
        {
            var oldValue = await _apiClient.GetStorageValue(key);

            return oldValue;
        }

        private async Task<Result<StorageValue>> GetStorageValueDecrypted(string key, UserKeyChain oldKeyChain)
        {
            var encryptedOldValue = await GetStorageValue(key);
            // A blank or missing value is returned unchanged: a failed fetch stays failed, and an
            // empty value succeeds as it is.
            if (string.IsNullOrWhiteSpace(encryptedOldValue.Value?.Value))
                return encryptedOldValue;

            var decryptedOldValue = new StorageValue(encryptedOldValue.Value!);
            var decryptedTextResult = Result.Fail<byte[]>(string.Empty);
            // The secret is disposed when the using block ends, straight after the sealed value is
            // decoded from Base64 and decrypted with it and the public key.
            using (var secret = oldKeyChain.GetSecret())
            {
                decryptedTextResult = MySodium.SealDecrypt(Convert.FromBase64String(decryptedOldValue.Value), secret.Buffer!, oldKeyChain.PublicKey);
            }

            // If decryption fails, a failure is returned instead of the still-encrypted value.
            if (!decryptedTextResult.Success)
                return Result.Fail<StorageValue>(string.Empty);
            // The decrypted bytes are turned back into a string on a new StorageValue built from
            // the fetched one.
            decryptedOldValue.Value = decryptedTextResult.Value!.ToStringValue();
            return Result.Ok(decryptedOldValue);
        }

        public bool IsKeychainMigrated(string version)
        {
            // Exact, case-sensitive match: "1.2.0" counts as migrated, while "1.2.1" or "1.2" do
            // not.
            return version.Equals("1.2.0");
        }

        public async Task<bool> AreContainerKeysMigrated()
        {
            // Existing container-key items prove the step already ran.
            if(await _itemKeyService.ItemsOfTypeExist(ItemType.ContainerKeys))
                return true;

            var allContainerGuidsCount = await _apiClient.GetContainerGuidCount();
            // A failed count request or a count of zero is treated as nothing to migrate, so both
            // count as migrated.
            if (!allContainerGuidsCount.Success || allContainerGuidsCount.Value == 0)
                return true;

            return false;
        }

        public async Task<bool> AreOptionsMigrated()
        {
            var areOptionsMigrated = await _itemKeyService.ItemsOfTypeExist(ItemType.UserSettings);
            if (!areOptionsMigrated)
                areOptionsMigrated = !(await GetStorageValue("cloud_keys")).Success;

            return areOptionsMigrated;
        }
    }
}
