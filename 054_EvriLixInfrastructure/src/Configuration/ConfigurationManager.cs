/*
 * Keeps locker configuration in step across the local config store, vault items and the tray
 * locker list. Restore and UpdateLocalCryptoVersion log and throw when local storage fails,
 * whereas UpdateCryptoVersion and the lookups return Result values. The version-changing methods
 * build a new Locker that carries every old field except the ones they change, then hand it to the
 * tray manager or to the caller. The lookups fetch encrypted data from the API and decrypt it with
 * the keychain the caller supplies.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Api.Contracts;
using EvriLix.Api.Contracts.Container;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Keys;
using EvriLix.Core.LockerConfig;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.Data.Tray.Models;
using EvriLix.Infrastructure.Configuration.Interfaces;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Infrastructure.Configuration
{
    [AppScope(Scope.SingleInstance, true, AppUsing.Application)]
    public class ConfigurationManager : IConfigurationManager
    {
        private readonly ILocalConfigurationStorage _configurationStorage;
        private readonly ICurrentUser _currentUser;
        private readonly IApiClient _client;
        private readonly IItemKeyService _itemService;
        private readonly ITrayLockerManager _trayLockerManager;
        private readonly IConfigDataDecryptor _configDataDecryptor;
        private readonly IMelranexLogger _logger;

        public ConfigurationManager(
            ILocalConfigurationStorage configurationStorage,
            IApiClient apiClient,
            ICurrentUser currentUser,
            IItemKeyService itemService,
            ITrayLockerManager trayLockerManager,
            IConfigDataDecryptor configDataDecryptor,
            IMelranexLogger logger
        )
        {
            _configurationStorage = configurationStorage;
            _client = apiClient;
            _currentUser = currentUser;
            _itemService = itemService;
            _trayLockerManager = trayLockerManager;
            _configDataDecryptor = configDataDecryptor;
            _logger = logger;
        }

        /// <summary>
        /// Rewrites the locker's local config from its vault item and returns the item keys, a
        /// refreshed locker and that config together. The tray list is not touched.
        /// </summary>
        public ContainerAccess Restore(Locker locker, ItemContainerKeys item)
        {
            // Only the locker id and the versions are known here, so the key and user fields stay
            // null and the fifth argument is fixed at 1.
            var config = new Data.Config.Config(
                locker.LockerId,
                null,
                null,
                item.ConfigVersion.ToVersionMajor(),
                1,
                null
            );
            // With LocalConfigurationStorage this writes <locker path>/encrypted/_locker.config.
            var writeResult = _configurationStorage.Write(IO.PathCombine(locker.Path, "encrypted"), config);
            if (!writeResult.Success)
            {
                _logger.Error(writeResult.Error);
                throw new Exception(writeResult.Error);
            }
            // The locker is stamped with the current UTC time and the current user's id, and its
            // version is the major part of ConfigVersion.
            var newLocker = new Locker(
                locker.LockerId,
                locker.Type,
                locker.Path,
                DateTime.UtcNow,
                _currentUser.User.Id,
                item.ConfigVersion.ToVersionMajor(),
                locker.Permission,
                locker.IsNotAccessible,
                locker.IsShared
            );
            return new ContainerAccess(item.Keys, newLocker, config);
        }

        public async Task<Result> UpdateCryptoVersion(Locker locker)
        {
            var item = await _itemService.GetItem<ItemContainerKeys>(locker.LockerId);
            // A null result or a failure both end here, with the item's error or an empty message.
            if (item?.Success != true) return Result.Fail(item?.Error ?? "");
            item.Value.ConfigVersion = "3.0.0";

            var result = await _itemService.UpdateItem(item.Value, locker.LockerId);
            // A failed save returns the service's result and leaves the tray untouched.
            if (!result.Success) return result;

            // Unlike Restore, this keeps LastAccessed and UserId; only the version becomes 3.
            var newLocker = new Locker
            (
                locker.LockerId,
                locker.Type,
                locker.Path,
                locker.LastAccessed,
                locker.UserId,
                3,
                locker.Permission,
                locker.IsNotAccessible,
                locker.IsShared
            );
            // The tray sees three calls in this order: update with the new locker, removal of the
            // old one, then addition of the new one.
            _trayLockerManager.UpdateLocker(newLocker);
            _trayLockerManager.RemoveLocker(locker, true);
            _trayLockerManager.AddLocker(newLocker);

            return Result.Ok();
        }


        /// <summary>
        /// Local-only counterpart: rewrites the stored config with version 3 and adds the updated
        /// locker to the tray, without touching the vault item.
        /// </summary>
        public void UpdateLocalCryptoVersion(Locker locker)
        {
            var configResult = _configurationStorage.Read(locker.EncryptedPath());
            if (!configResult.Success)
            {
                _logger.Error(configResult.Error);
                throw new Exception(configResult.Error);
            }

            var config = configResult.Value;
            // Keys, users and the fifth argument are copied from the stored config; only the
            // fourth argument becomes 3.
            var newCryptoConfig = new Data.Config.Config(config.GUID,
                config.EncryptionPublicKey,
                config.SigningPublicKey,
                3,
                config.CryptoConfigVersion,
                config.Users);

            var result = _configurationStorage.Write(locker.EncryptedPath(), newCryptoConfig);
            if (!result.Success)
            {
                _logger.Error(result.Error);
                throw new Exception(result.Error);
            }

            var newLockerWithUpdatedVersion = new Locker
            (
                locker.LockerId,
                locker.Type,
                locker.Path,
                locker.LastAccessed,
                locker.UserId,
                3,
                locker.Permission,
                locker.IsNotAccessible,
                locker.IsShared
            );
            _trayLockerManager.AddLocker(newLockerWithUpdatedVersion);
        }

        public async Task<Result<ContainerGuids[]>> GetUserContainerGuids(UnlockedKeyChain oldKeyChain)
        {
            var count = await _client.GetContainerGuidCount();
            // Each API failure gives a failed result holding an empty array.
            if (!count.Success) return Result.Fail<ContainerGuids[]>(count.Error, Array.Empty<ContainerGuids>());
            // A positive count calls GetContainerGuids(0, count), so a count of 12 becomes (0,
            // 12). Otherwise the parameterless overload is used.
            var containersResult = count.Value > 0 ? await _client.GetContainerGuids(0, count.Value) : await _client.GetContainerGuids();
            if (!containersResult.Success) return Result.Fail<ContainerGuids[]>(containersResult.Error, Array.Empty<ContainerGuids>());
            return Result.Ok(_configDataDecryptor.DecryptContainerGuids(containersResult.Value, oldKeyChain).Value);
        }

        public async Task<Result<Guid[]>> GetUserItemsGuids()
        {
            try
            {
                // Returns the ids of all Container items. Any exception is logged and turned into
                // a fixed error.
                return Result.Ok((await _itemService.GetItems(new[] { ItemType.Container })).SelectToArray(i => i.Id));
            }
            catch (Exception exception)
            {
                _logger.Error("Failed to retrieve containers keys:", exception);
                return Result.Fail<Guid[]>(Errors.FailedToRetrieveLockersConfigsFromApi);
            }
        }

        public async Task<Result<ItemContainerKeys>> GetDecryptedContainerKey(ContainerGuids guids, UnlockedKeyChain oldKeyChain)
        {
            var remoteConfigData = await GetRemoteContainerConfig(guids);
            // Fails with an empty message only when the fetch failed and returned no value.
            // Otherwise the value goes to the decryptor.
            if (!remoteConfigData.Success && remoteConfigData.Value is null) return Result.Fail<ItemContainerKeys>("");
            return _configDataDecryptor.DecryptContainerKey(guids, oldKeyChain, remoteConfigData.Value);
        }

        private async Task<Result<ContainerConfigAndShareListItems>> GetRemoteContainerConfig(ContainerGuids containerGuids)
        {
            // The API filter is keyed by the mapping id, the container GUID and the salt.
            var filter = new ContainerFilter(new Filters(
                containerGuids.MappingId.ToString(),
                containerGuids.Guid.ToString(),
                containerGuids.Salt
            ));
            return await _client.GetContainerConfigurationAndShareListItems(filter);
        }
    }
}
