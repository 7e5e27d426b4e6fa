/*
 * Opens an existing container. It reads the local config at the encrypted path and uses that
 * config's GUID to fetch and decrypt the vault item holding the container keys. It then builds a
 * fresh Locker and a config copy whose versions come from the vault item. Open fails with
 * ContainerFileParsingError if the local config cannot be read. It fails with ItemNotFoundInVault
 * if the item is missing, its active key is marked removed, or it cannot be decrypted.
 */
using EvriLix.Core.Extensions;
using EvriLix.Core.Keys;
using EvriLix.Core.LockerConfig;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Vault;
using EvriLix.Infrastructure.Configuration.Interfaces;
using EvriLix.SystemBase.Utils;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace EvriLix.Infrastructure.Configuration
{
    [AppScope(Scope.Singleton, AppUsing.SafeInstance)]
    public class ConfigReader : IConfigReader
    {
        private readonly ILocalConfigurationStorage _configurationStorage;
        private readonly ICurrentUser _currentUser;
        private readonly IItemKeyService _itemService;
        private readonly ITrayLockerManager _trayLockerManager;

        public ConfigReader(
            ILocalConfigurationStorage configurationStorage,
            ICurrentUser currentUser,
            IItemKeyService itemService,
            ITrayLockerManager trayLockerManager)
        {
            _configurationStorage = configurationStorage;
            _currentUser = currentUser;
            _itemService = itemService;
            _trayLockerManager = trayLockerManager;
        }

        public async Task<ContainerAccessResult> Open(string containerPath, string encryptedPath, Locker locker)
        {
            var configResult = _configurationStorage.Read(encryptedPath);

            if (!configResult.Success)
            {
                return new ContainerAccessResult(ContainerAccessFailReason.ContainerFileParsingError);
            }

            // The local config only provides the GUID; the keys themselves come from the vault.
            VaultSharableItem item = await _itemService.GetVaultItem(configResult.Value.GUID);

            var decryptedItemResult = await _itemService.DecryptItem<ItemContainerKeys>(item);

            // Three separate conditions lead to the same fail reason, so callers cannot tell a
            // removed share from a decryption failure.
            if (item is null || item.ActiveItemKey.Status == Data.Enums.ItemShareStatus.Removed || !decryptedItemResult.Success)
            {
                return new ContainerAccessResult(ContainerAccessFailReason.ItemNotFoundInVault);
            }

            // The config version and crypto config version come from the decrypted vault item, not
            // from the local file.
            var configCopy = new Data.Config.Config(
                configResult.Value.GUID,
                default,
                default,
                decryptedItemResult.Value.ConfigVersion.ToVersionMajor(),
                decryptedItemResult.Value.CryptoConfigVersion,
                default);

            var unlockedLocker = MakeLocker(containerPath, ref locker, configResult.Value, item, decryptedItemResult.Value);

            return new ContainerAccessResult(new ContainerAccess(decryptedItemResult.Value.Keys, unlockedLocker, configCopy));
        }

        /// <summary>
        /// Builds a new Locker rather than changing the existing one. Permission, access and share
        /// flags, and sync status are copied from the known locker if there is one. Otherwise it
        /// falls back to the item key's first ACL, false, false and Synced.
        /// </summary>
        private Locker MakeLocker(string containerPath, ref Locker locker, Data.Config.Config config, VaultSharableItem item, ItemContainerKeys decryptedItem)
        {
            if (locker is null)
            {
                // When the caller passes no locker, it is looked up by path. The result can still
                // be null, which leads to the fallbacks below.
                locker = _trayLockerManager.FindLocker(containerPath);
            }

            return new Locker
            (
                config.GUID,
                containerPath.GetLockerType(_currentUser.User.Id),
                containerPath,
                DateTime.UtcNow,
                _currentUser.User.Id,
                decryptedItem.ConfigVersion.ToVersionMajor(),
                locker?.Permission ?? item.ActiveItemKey.ItemAcls.FirstOrDefault(),
                locker?.IsNotAccessible ?? false,
                locker?.IsShared ?? false
            )
            {
                SyncStatus = locker?.SyncStatus ?? LockerStatus.Synced,
            };
        }
    }
}
