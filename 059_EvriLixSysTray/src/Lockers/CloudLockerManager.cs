/*
 * Reconciles the cloud locker folders on disk with the locker items the account's vault returns.
 * LoadCloudLockers makes sure the cloud folder exists, scans it for "*.locker" directories and
 * deletes empty ones. It then fetches organization groups, which must succeed, and the vault
 * items. Each folder not already registered as a local locker is matched to its vault item by the
 * GUID in its config: it is either announced for deletion or built into a Locker, added to the
 * tray manager and post-processed in the background. Vault lockers that are still live and have no
 * entry in the tray manager then get an access grant request.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Helpers;
using EvriLix.Core.Keys;
using EvriLix.Core.Lockers;
using EvriLix.Core.LockerConfig;
using EvriLix.Core.Settings;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Extensions;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Tray.Contracts.Organizations;
using EvriLix.Data.Tray.Events.Lockers;
using EvriLix.Data.Tray.Events.LockersShare;
using EvriLix.FileSystem.Shared.Structure.Locker;
using EvriLix.Infrastructure.Configuration.Interfaces;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SysTray.Lockers.Interfaces;
using EvriLix.SystemBase.Utils;
using CustomIO = EvriLix.SystemBase.IO;

namespace EvriLix.SysTray.Lockers
{
    /// <summary>
    /// Registered as one shared instance, so the tray locker manager it fills is the same one other
    /// components read.
    /// </summary>
    [AppScope(Scope.Singleton, isPublic: true)]
    public class CloudLockerManager : ICloudLockerManager
    {
        private readonly ICurrentUser _currentUser;
        private readonly IMediator _mediator;
        private readonly ILocalConfigurationStorage _configurationStorage;
        private readonly ITrayLockerManager _trayLockerManager;
        private readonly IItemKeyService _itemKeyService;
        private readonly IConfigurationManager _configurationManager;
        private readonly Analytics.Interfaces.IAdditionalAnalyticsService _additionalAnalyticsService;
        private readonly IOrganizationGroupsManager _organizationGroupsManager;
        private readonly IMelranexLogger _logger;

        public CloudLockerManager(
            ICurrentUser currentUser,
            ILocalConfigurationStorage configurationStorage,
            ITrayLockerManager trayLockerManager,
            IItemKeyService itemKeyService,
            IMediator mediator,
            IConfigurationManager configurationManager,
            IOrganizationGroupsManager organizationGroupsManager,
            Analytics.Interfaces.IAdditionalAnalyticsService additionalAnalyticsService,
            IMelranexLogger logger)
        {
            _logger = logger;
            _currentUser = currentUser;
            _configurationStorage = configurationStorage;
            _trayLockerManager = trayLockerManager;
            _itemKeyService = itemKeyService;
            _mediator = mediator;
            _configurationManager = configurationManager;
            _organizationGroupsManager = organizationGroupsManager;
            _additionalAnalyticsService = additionalAnalyticsService;
        }

        public async Task LoadCloudLockers()
        {
            // With no cloud path configured there is nothing to scan, and nothing else in the
            // method runs, including the vault lookup.
            if (SettingsManager.CloudLockerPath == null)
            {
                return;
            }

            // create Cloud folder if it doesn't exist
            if (!CustomIO.DirectoryExists(SettingsManager.CloudLockerPath))
            {
                CustomIO.CreateDirectory(SettingsManager.CloudLockerPath);
            }

            // Snapshot of local lockers, so a folder already registered as local is not registered
            // a second time as a cloud locker.
            Locker[] localLockers = _trayLockerManager.Lockers.Where(l => l.Type == LockerType.Local).ToArray();

            var cloudPath = SettingsManager.CloudLockerPath;

            // Recursive search, so ".locker" directories nested at any depth below the cloud path
            // are found.
            var localCloudLockerPaths =
                Alphaleonis.Win32.Filesystem.Directory.GetDirectories(cloudPath, "*.locker",
                    SearchOption.AllDirectories);

            // Only folders with content go on; empty ones are removed from disk here and never
            // reach the vault matching.
            string[] locallyExistingCloudLockers = DeleteEmptyLockersFromPaths(localCloudLockerPaths);

            var orgResult = await _organizationGroupsManager.FetchUserGroups();
            if (!orgResult.Success)
            {
                // Stops the whole load before any vault items are read or any locker is added.
                throw new Exception("Can't load lockers - fetching organization groups was unsuccessful");
            }

            // Includes deleted items, so a local folder whose vault item was deleted can still be
            // matched and told to delete.
            VaultSharableItem[] apiLockers = await _itemKeyService.GetLockerItemsWithDeleted();
            
            _additionalAnalyticsService.SendAccessibleLockersAnalytics(apiLockers);

            // Each folder is handled inside its own try block, so a missing "encrypted" directory
            // or an unreadable config only logs an error and the loop moves to the next folder.
            foreach (string lockerPath in locallyExistingCloudLockers)
            {
                try
                {
                    if (localLockers.Any(r => r.Path.EqualsIgnoringCase(lockerPath)))
                    {
                        continue;
                    }

                    var locker = new LockerContainer(lockerPath);
                    Config localConfig = GetConfigFromLockerPath(locker);
                    VaultSharableItem apiLocker = apiLockers.FirstOrDefault(i => i.Id == localConfig.GUID);

                    // True when no vault item has this GUID or the item has a deletion date; in
                    // both cases the locker is only built with defaults for the delete event and
                    // is never added to the tray manager.
                    if (apiLocker is not { ItemDeletedAt: null })
                    {
                        Locker deletedLocker = ConstructLocker(localConfig.GUID, locker.Path);
                        await _mediator.Publish(new LockerDeleteInstructionReceived(deletedLocker));
                        continue;
                    }

                    // Decrypts keys only for a share that is Accepted; a missing active key or any
                    // other status leaves apiConfig null, so the locker is built as needing an
                    // access request.
                    var apiConfig = apiLocker?.ActiveItemKey == null || apiLocker.ActiveItemKey.Status != ItemShareStatus.Accepted ? null : (await _itemKeyService.DecryptItem<ItemContainerKeys>(apiLocker)).Value;

                    var createdLocker = ConstructLocker(localConfig.GUID, locker.Path, apiLocker, apiConfig);

                    _trayLockerManager.AddLocker(createdLocker);

                    // Passed to TaskRunner and not awaited here, so renaming and version fixes do
                    // not hold up the loading loop.
                    TaskRunner.Run(PostProcessLocker, createdLocker, localConfig, apiConfig);
                }
                catch (Exception e)
                {
                    _logger?.Error("Failed to load cloud locker", e);
                }
            }

            // Create cloud lockers that doesn't exist locally but is defined in the account
            await Task.Run(() => CreateNonExistingCloudLockers(apiLockers));
        }

        /// <summary>
        /// Does nothing for lockers without decrypted keys, because both checks below need the
        /// vault's config.
        /// </summary>
        private async Task PostProcessLocker(Locker locker, Config localConfig, ItemContainerKeys apiConfig)
        {
            if (apiConfig == null)
            {
                return;
            }

            // A vault crypto version newer than the local config's version is written back
            // locally; a failure there only logs a warning and the name check still runs.
            if (locker.CloudCryptoVersion > localConfig.ConfigVersion)
            {
                try
                {
                    _configurationManager.UpdateLocalCryptoVersion(locker);
                }
                catch (Exception e)
                {
                    _logger.Warning("Unable to fix locker cloud version", e);
                }
            }

            // Compares the folder name without its extension to the vault name. For example, a
            // vault name containing invalid file-name symbols has them replaced and the extension
            // appended before the rename is requested.
            if (!locker.ContainerNameUnextended().Equals(apiConfig.LockerName))
            {
                var sanitized = apiConfig.LockerName.IsValidFileNameSymbols() ? apiConfig.LockerName : apiConfig.LockerName.ReplaceInvalidFileNameSymbols();
                var containerName = LockerContainerPath.Extended(sanitized);

                await _mediator.Publish(new LockerLocalRenameRequired(locker.LockerId, containerName));
            }
        }

        /// <summary>
        /// Without both item and apiConfig the locker keeps the defaults: crypto version 3, no
        /// access, needs an access request, not shared.
        /// </summary>
        private Locker ConstructLocker(
            Guid lockerId,
            string lockerPath,
            VaultSharableItem item = null,
            ItemContainerKeys apiConfig = null)
        {
            var cryptoVersion = 3;

            var cloudUri = _currentUser.User.CloudUri;

            var shardUrl = apiConfig?.ShardUrl;

            var accessType = AclEnum.None;
            var needsAccessRequest = true;
            var isShared = false;

            if (item != null && apiConfig != null)
            {
                // Crypto version is the major part of the vault config version.
                cryptoVersion = apiConfig.ConfigVersion.ToVersionMajor();

                var key = item.ActiveItemKey;
                // Access comes from the first ACL of the active key, falling back to None when
                // there is no key or no ACL.
                accessType = key?.ItemAcls.FirstOrDefault() ?? AclEnum.None;
                needsAccessRequest = false;
                // Shared means more than one key is not deleted, as LockerShareStatusManager counts it.
                isShared = item.Keys.Count(x => !x.DeletedAt.HasValue) > 1;
            }

            return new(lockerId, LockerType.Cloud, lockerPath, DateTime.UtcNow, _currentUser.User.Id, cryptoVersion, accessType,
                needsAccessRequest, isShared)
            {
                SyncStatus = needsAccessRequest ? LockerStatus.Synced : LockerStatus.WaitingForSync,
            };
        }

        /// <summary>
        /// Throws instead of returning a failed result, so the caller's catch skips the folder.
        /// </summary>
        private Config GetConfigFromLockerPath(LockerContainer locker)
        {
            if (!CustomIO.DirectoryExists(locker.EncryptedPath))
            {
                throw new Exception("Directory 'encrypted' not found.");
            }

            Result<Config> result = _configurationStorage.Read(locker.EncryptedPath);

            if (!result.Success)
            {
                throw new Exception("Cannot read locker config");
            }

            return result.Value;
        }

        /// <summary>
        /// Keeps input order for the folders that are not deleted; a folder whose deletion throws
        /// counts as not deleted and stays in the list.
        /// </summary>
        private string[] DeleteEmptyLockersFromPaths(string[] paths)
        {
            // Deleting empty lockers from dir
            var nonEmptyLockers = new System.Collections.Generic.List<string>();
            foreach (string path in paths)
            {
                var deleted = DeleteEmptyLocker(path);
                if (!deleted)
                {
                    nonEmptyLockers.Add(path);
                }
            }

            return nonEmptyLockers.ToArray();
        }

        private bool DeleteEmptyLocker(string path)
        {
            try
            {
                if (!Alphaleonis.Win32.Filesystem.Directory.EnumerateFileSystemEntries(path).Any())
                {
                    // For a path that IsCloudLockerPath accepts for the current user, the parent
                    // directory is deleted instead of the ".locker" folder itself.
                    CustomIO.DeleteDirectory(path.IsCloudLockerPath(_currentUser.User.Id) ? CustomIO.GetParent(path) : path, false);
                    return true;
                }
            }
            catch (Exception e)
            {
                _logger?.Error("Failed to delete empty locker", e);
            }

            return false;
        }

        /// <summary>
        /// A vault locker qualifies only when it is live, has a non-pending active key and is not
        /// yet in the tray manager; all qualifying ones are decrypted concurrently.
        /// </summary>
        private async Task CreateNonExistingCloudLockers(VaultSharableItem[] apiLockers)
        {
            await Task.WhenAll(
                apiLockers
                    .Where(l => IsApiLockerNotDeletedAndNotPending(l) && _trayLockerManager.FindLocker(l.Id) == null)
                    .Select(DecryptVaultItemAndGrantAccess));
        }

        private async Task DecryptVaultItemAndGrantAccess(VaultSharableItem locker)
        {
            var config = await _itemKeyService.DecryptItem<ItemContainerKeys>(locker);

            // Lockers whose keys fail to decrypt are skipped without an error.
            if (!config.Success || config.Value is null)
            {
                return;
            }

            // Only cloud lockers not marked for deletion lead to a LockerAccessGranted request.
            if (!config.Value.IsCloudLocker() || config.Value.MarkedForDeletion)
            {
                return;
            }

            await _mediator.Send(new LockerAccessGranted(locker.Id));
        }

        private static bool IsApiLockerNotDeletedAndNotPending(VaultSharableItem apiLocker)
        {
            return !apiLocker.ItemDeletedAt.HasValue &&
                   apiLocker.ActiveItemKey != null &&
                   apiLocker.ActiveItemKey.Status != ItemShareStatus.Pending;
        }
    }
}
