/*
 * Creates a new locker and everything it needs to be opened. It takes the locker GUID from the
 * path, or makes a new one, and generates fresh container keys. It stores those keys as a vault
 * item, writes a local config to the encrypted path, and registers a Locker with the tray manager.
 * The vault item is created first and throws on failure, so nothing is written locally and no
 * locker is registered unless the keys are stored. The caller gets the clear keys, the locker and
 * the config bundled together.
 */
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Core.Keys;
using EvriLix.Core.LockerConfig;
using EvriLix.Core.Settings;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Infrastructure.Configuration.Interfaces;
using EvriLix.SystemBase.Utils;
using System;
using System.Threading.Tasks;

namespace EvriLix.Infrastructure.Configuration
{
    [AppScope(Scope.Singleton, AppUsing.SafeInstance)]
    public class ConfigCreator : IConfigCreator
    {
        private readonly ILocalConfigurationStorage _configurationStorage;
        private readonly ICurrentUser _currentUser;
        private readonly IItemKeyService _itemService;
        private readonly ITrayLockerManager _trayLockerManager;

        public ConfigCreator(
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

        public async Task<ContainerAccess> Create(string lockerPath, string encryptedPath)
        {
            // The GUID from the path is reused for the vault item, the config and the locker, so
            // all three share one identity.
            var guid = ParseLockerGuidFromPath(lockerPath);

            var clearContainerKeys = GenerateContainerKeys();

            // Must come before SaveConfig and AddNewLocker: if this throws, the method stops
            // before any local state is written.
            await CreateVaultsItem(lockerPath, guid, clearContainerKeys);

            var clearConfig = SaveConfig(encryptedPath, guid);

            var locker = AddNewLocker(lockerPath, guid);

            return new ContainerAccess(clearContainerKeys, locker, clearConfig);
        }

        private Locker AddNewLocker(string lockerPath, Guid guid)
        {
            // The locker type is derived from the path and the current user's id, so the same path
            // can give different types for different users.
            var type = lockerPath.GetLockerType(_currentUser.User.Id);

            var locker = new Locker(
                guid,
                type,
                lockerPath,
                DateTime.UtcNow,
                _currentUser.User.Id,
                3,
                AclEnum.Use);

            // Registers the locker with the tray manager so later lookups by GUID or path can find
            // it.
            _trayLockerManager.AddLocker(locker);

            return locker;
        }

        private Data.Config.Config SaveConfig(string encryptedPath, Guid guid)
        {
            var clearConfig = new Data.Config.Config(guid, default, default, 3, 1);

            // The same object passed to Write is returned, so the caller holds the instance that
            // was stored.
            _configurationStorage.Write(encryptedPath, clearConfig);

            return clearConfig;
        }

        private async Task CreateVaultsItem(string lockerPath, Guid guid, ContainerKeys clearContainerKeys)
        {
            // The vault item gets the path's unextended name, not the full path.
            var shortLockerName = LockerContainerPath.GetUnextendedName(lockerPath);

            // A cloud URI is recorded only for paths under the cloud locker root; local lockers
            // get an empty string.
            var cloudUri = lockerPath.StartsWith(SettingsManager.CloudLockerPath) ? _currentUser.User.CloudUri : string.Empty;

            var containerKeysResult = new ItemContainerKeys(shortLockerName, guid, clearContainerKeys, "3.0.0", 1, cloudUri);

            var result = await _itemService.CreateItem(containerKeysResult, guid, ItemType.Locker);

            if (!result.Success)
            {
                // Turns the service's failure result into an exception carrying its error text,
                // which aborts Create.
                throw new Exception(result.Error);
            }
        }

        private ContainerKeys GenerateContainerKeys()
        {
            // Only the private halves of the data and signing key pairs are kept in ContainerKeys,
            // together with the volume key.
            var dataKeyPair = MySodium.GeneratePublicKeyPair();
            var signKeyPair = MySodium.GenerateSigningKeyPair();
            var volumeKey = MySodium.GenerateVolumeKey();
            return new ContainerKeys(dataKeyPair.PrivateKey, signKeyPair.PrivateKey, volumeKey);
        }

        private Guid ParseLockerGuidFromPath(string lockerPath)
        {
            // The GUID is expected in the second-to-last backslash segment, e.g.
            // "X:\root\<guid>\file" gives "<guid>". A path with no backslash has one segment, so
            // the index is -1 and the lookup throws.
            var splitPath = lockerPath.Split('\\');

            if (!Guid.TryParse(splitPath[splitPath.Length - 2], out var guid))
            {
                // If that segment is not a GUID, a random one is used, so the locker is not tied
                // to its folder name.
                guid = Guid.NewGuid();
            }

            return guid;
        }
    }
}
