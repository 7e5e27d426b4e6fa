/*
 * Reconciles the user's local cloud lockers with the locker items returned by the sync API, then
 * applies the result on this machine. Builder methods compare local lockers with decrypted API
 * items and produce CloudLocker instructions: Delete, RemovedAccess, Create or Rename. Each
 * applier method picks one instruction kind out of a shared list and acts on it through the locker
 * service, the tray locker manager or the sync client. Run awaits Reconcile, passes its outcome to
 * a callback from the caller, and refreshes the tray only when the reported count is positive. The
 * tray manager's locker list gives the local state, and the current user owns any locker created
 * here.
 */
using EvriLix.Cloud.Hashing;
using EvriLix.Cloud.HashProviders.DataContracts;
using EvriLix.Cloud.NLSync.DataContracts;
using EvriLix.Infrastructure.Hashing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ThreadState = System.Threading.ThreadState;
using EvriLix.Analytics.Interfaces;
using EvriLix.Authentication;
using EvriLix.Cloud.Enum;
using EvriLix.Cloud.Enums;
using EvriLix.Cloud.Models;
using EvriLix.Cloud.NLSync.Interfaces;
using EvriLix.Core;
using EvriLix.Core.Analysis;
using EvriLix.Core.Config;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Keys;
using EvriLix.Core.Keys.KeyChain;
using EvriLix.Core.Settings;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Models.Locker;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Notifications;
using EvriLix.Data.Notifications.Models;
using EvriLix.Data.Providers;
using EvriLix.Data.Requests;
using EvriLix.Data.Safe;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Infrastructure.Configuration.Interfaces;
using EvriLix.Logging;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Extensions;
using EvriLix.SystemBase.Logging;
using SafeCloudLocker = EvriLix.Data.Providers.SafeCloudLocker;

namespace EvriLix.Cloud.Handlers;

public partial class ReconcileHandler : CloudOperationHandler
{
    private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

    private readonly CurrentUser _currentUser;

    private readonly INLSyncClientManager _nlSyncClientManager;

    private readonly IItemKeyService _itemKeyService;

    private readonly ILockerService _lockerService;

    private readonly IAdditionalAnalyticsService _additionalAnalyticsService;

    private readonly IConfigurationManager _configurationManager;

    private readonly ITrayLockerManager _trayLockerManager;

    private readonly IUserSettingsManager _userSettingsManager;

    private readonly IKeyChainManager _keyChainManager;

    /// <summary>
    /// instanceLoader is passed straight to the base handler; every other dependency is stored in a
    /// field for the reconcile helpers.
    /// </summary>
    public ReconcileHandler(
        CurrentUser currentUser,
        INLSyncClientManager nlsyncClientManager,
        IItemKeyService itemKeyService,
        ILockerService lockerService,
        IInstanceLoader instanceLoader,
        IAdditionalAnalyticsService additionalAnalyticsService,
        IConfigurationManager configurationManager,
        ITrayLockerManager trayLockerManager,
        IUserSettingsManager userSettingsManager,
        IKeyChainManager keyChainManager
    )
        : base(instanceLoader)
    {
        _currentUser = currentUser;
        _nlSyncClientManager = nlsyncClientManager;
        _itemKeyService = itemKeyService;
        _lockerService = lockerService;
        _additionalAnalyticsService = additionalAnalyticsService;
        _configurationManager = configurationManager;
        _trayLockerManager = trayLockerManager;
        _userSettingsManager = userSettingsManager;
        _keyChainManager = keyChainManager;
    }

    public override async Task<Result> Run(params object[] parameters)
    {
        // The first parameter is cast to a callback taking Result<Locker>. It receives a null
        // locker together with Reconcile's success flag and error. A null callback is skipped by
        // the null-conditional call.
        var result = await Reconcile();

        ((Action<Result<Locker>>)parameters[0])?.Invoke(new Result<Locker>(null, result.Success, result.Error, 0));

        // A failed reconcile, or one whose Value is zero or less, returns without notifying the
        // tray. For example, Success true with Value 3 reaches NotifyLockersUpdated.
        if (!result.Success || result.Value <= 0)
            return result;

        _trayLockerManager.NotifyLockersUpdated();

        return result;
    }

    private async Task<List<CloudLocker>> ReconcileLockersFromApi(List<VaultSharableItem> apiLockers)
    {
        var result = new List<CloudLocker>();

        // Only local cloud lockers with CloudCryptoVersion above 2 take part, so a locker at
        // version 2 or lower is invisible to all three builders. Its live API item is then treated
        // as having no local counterpart in the Create and Rename check.
        var localCloudLockers = GetCloudLockers().Where(r => r.CloudCryptoVersion > 2).ToList();
        // Instructions are appended in a fixed order: Delete, then RemovedAccess, then Create or
        // Rename. Any applier that looks up an instruction by id alone, as RenameLockers does,
        // sees the earliest one.
        result.AddRange(GetApiLockersDeleteInstructions(localCloudLockers, apiLockers));
        result.AddRange(GetApiLockersRemoveAccessInstructions(localCloudLockers, apiLockers));
        result.AddRange(await GetApiLockersCreateAndRenameInstructions(localCloudLockers, apiLockers));

        return result;
    }

    /// <summary>
    /// In case keyChainManager failed to update old lockers on keychain migration
    /// we need to get try again to get reconcile them with old info from local and nlsync api
    /// </summary>
    /// <param name="apiLockers">A list with <see cref="VaultSharableItem"/> </param>
    /// <param name="oldLockers">An array with <see cref="CloudLocker"/> </param>
    /// <returns>A list with <see cref="CloudLocker"/> </returns>
    private async Task<List<CloudLocker>> GetLockersToUpdateAfterKeychainMigration(
        List<VaultSharableItem> apiLockers,
        CloudLocker[] oldLockers)
    {
        var lockersToUpdate = new List<CloudLocker>();

        foreach (var apiLocker in apiLockers.Where(IsApiLockerNotDeletedAndNotPending))
        {
            var config = await _itemKeyService.DecryptItem<ItemContainerKeys>(apiLocker);
            if (!config.Success)
                continue;

            // An item with both a locker name and a shard URL is complete and skipped. An item
            // missing either, or whose decrypted value is null, stays a candidate for updating
            // from old local data.
            if (!string.IsNullOrEmpty(config.Value?.LockerName) && !string.IsNullOrEmpty(config.Value?.ShardUrl))
                continue;

            // A candidate with no old locker of the same Id is dropped, so every returned entry is
            // an element of oldLockers.
            var lockerToUpdate = oldLockers.FirstOrDefault(ol => ol.Id == apiLocker.Id);
            if (lockerToUpdate == null)
                continue;

            lockersToUpdate.Add(lockerToUpdate);
        }

        return lockersToUpdate;
    }

    private async Task<Result<NLCloudRootContents>> GetLegacyLockersIfKeysAreSet(List<Locker> locallyFoundLockers)
    {
        // The default is a successful result with an empty locker list, so callers get the same
        // shape whether or not the sync client has keys. Remote root contents are fetched only
        // when keys are set, and that call's result, failure included, is returned unchanged.
        var nlSyncLegacyLockers =
            Result.Ok(new NLCloudRootContents {Lockers = []}); ;

        if (_nlSyncClientManager.AreKeysSet())
        {
            nlSyncLegacyLockers = await _nlSyncClientManager
                .GetCloudRootContents(
                    locallyFoundLockers
                );
        }

        return nlSyncLegacyLockers;
    }

    private void ValidateAndFixLockersNames(List<CloudLocker> lockers)
    {
        foreach (var locker in lockers)
        {
            // Null or blank names are left alone, as are names that contain only valid file-name
            // symbols. Otherwise the invalid symbols are replaced in place on the instruction.
            if (string.IsNullOrWhiteSpace(locker.Name) || locker.Name.IsValidFileNameSymbols())
                continue;

            locker.Name = locker.Name.ReplaceInvalidFileNameSymbols();

            // The instruction becomes Rename only when its current value is not among the enum
            // values other than Rename; a null instruction is read as the enum's default value for
            // this check.
            var availableInstructions = EnumExtensions.GetValues<InstructionEnum>().ToList();
            availableInstructions.Remove(InstructionEnum.Rename);

            if (!availableInstructions.Contains(locker.Instruction ?? default(InstructionEnum)))
                locker.Instruction = InstructionEnum.Rename;
        }
    }

    private static IEnumerable<CloudLocker> GetApiLockersDeleteInstructions(
        List<Locker> locallyFoundLockers,
        List<VaultSharableItem> apiLockers)
    {
        // Delete covers two cases: a local locker whose API item has ItemDeletedAt set, and a
        // local locker with no API item of the same id. Example: local lockers A, B and C with API
        // items A (deleted) and B (live) give Delete for A and C.
        var deletedLockers =
            locallyFoundLockers.Intersect(
                apiLockers,
                (r, o) => r.LockerId == o.Id && o.ItemDeletedAt.HasValue
            ).ToList();

        deletedLockers.AddRange(locallyFoundLockers.Except(apiLockers, (r, ai) => r.LockerId == ai.Id));

        // Each instruction keeps the local locker's permission. Name and shard URL stay unset,
        // since DeleteLockers matches only by id.
        return deletedLockers
            .Select(deletedLocker => new CloudLocker
            {
                Id = deletedLocker.LockerId,
                Instruction = InstructionEnum.Delete,
                Permission = deletedLocker.Permission
            });
    }

    private static IEnumerable<CloudLocker> GetApiLockersRemoveAccessInstructions(
        List<Locker> locallyFoundLockers,
        List<VaultSharableItem> apiLockers)
    {
        // RemovedAccess marks a locker whose item is still alive but whose identity key item has
        // been deleted. Delete needs ItemDeletedAt set or no API item at all, so the same API item
        // never feeds both.
        return locallyFoundLockers.Intersect(
            apiLockers,
            (r, o) =>
                r.LockerId == o.Id &&
                o.ItemDeletedAt == null &&
                o.IdentityKeyItemDeletedAt != null
        ).Select(
            (locker) => new CloudLocker
            {
                Id = locker.LockerId,
                Instruction = InstructionEnum.RemovedAccess,
                Permission = locker.Permission
            }
        );
    }

    private async Task<IEnumerable<CloudLocker>> GetApiLockersCreateAndRenameInstructions(
        List<Locker> locallyFoundLockers,
        List<VaultSharableItem> apiLockers)
    {
        var result = new List<CloudLocker>();

        // Items that fail to decrypt are skipped one by one rather than ending the pass.
        foreach (var locker in apiLockers.Where(IsApiLockerNotDeletedAndNotPending))
        {
            var config = await _itemKeyService.DecryptItem<ItemContainerKeys>(locker);
            if (!config.Success)
                continue;

            // An item lacking a name or shard URL, or flagged MarkedForDeletion, produces no
            // instruction here. Incomplete items are the ones
            // GetLockersToUpdateAfterKeychainMigration collects.
            if (string.IsNullOrEmpty(config.Value?.LockerName) ||
                string.IsNullOrEmpty(config.Value?.ShardUrl) ||
                config.Value?.MarkedForDeletion == true)
            {
                continue;
            }

            // With no local locker of that id, a Create is emitted. It carries the decrypted name,
            // the shard URL, the major config version and the item key's first ACL as permission,
            // or the default when there is no ACL.
            if (!locallyFoundLockers.Any(ll => ll.LockerId.Equals(locker.Id)))
            {
                result.Add(new CloudLocker
                {
                    Id = locker.Id,
                    Instruction = InstructionEnum.Create,
                    Name = config.Value.LockerName,
                    ShardUrl = config.Value.ShardUrl,
                    CloudConfigVersion = config.Value.ConfigVersion.ToVersionMajor(),
                    Permission = locker.ItemKey.ItemAcls.FirstOrDefault()
                });

                continue;
            }

            // A locker known locally gets Rename only when its container name without the
            // extension differs from the decrypted name. An equal name yields no instruction.
            if (locallyFoundLockers.Any(ll => ll.LockerId.Equals(locker.Id) &&
                                              !ll.ContainerNameUnextended()
                                                  .Equals(config.Value.LockerName)))
            {
                result.Add(new CloudLocker
                {
                    Id = locker.Id,
                    Instruction = InstructionEnum.Rename,
                    Name = config.Value.LockerName,
                    ShardUrl = config.Value.ShardUrl,
                    CloudConfigVersion = config.Value.ConfigVersion.ToVersionMajor(),
                    Permission = locker.ItemKey.ItemAcls.FirstOrDefault()
                });
            }
        }

        return result;
    }

    private async Task OffloadLockers(List<Locker> locallyFoundLockers, List<CloudLocker> lockers)
    {
        // Create instructions are checked again against the given local list, so a locker already
        // present locally is not offloaded a second time.
        var shareableLockersForUser = lockers.Where(l => l.Instruction == InstructionEnum.Create
                                                         && locallyFoundLockers.All(lfl => lfl.LockerId != l.Id))
                                             .ToArray();

        foreach (var locker in shareableLockersForUser)
        {
            // The folder is CloudLockerPath/<locker id>/<name>, and the locker stores the extended
            // form of this path. The locker type is worked out from that path and the current
            // user's id.
            var path = LockerContainerPath.Extended(
                IO.PathCombine(
                    SettingsManager.CloudLockerPath,
                    locker.Id.ToString(),
                    locker.Name
                )
            );

            var lockerType = path.GetLockerType(_currentUser.User.Id);
            // The second id is Guid.Empty and the owner is the current user. SyncStatus starts as
            // Empty, and MakeLocal is handed an empty file list.
            var newLocker = new Locker(
                locker.Id,
                Guid.Empty,
                lockerType,
                path,
                DateTime.Now,
                _currentUser.User.Id,
                locker.CloudConfigVersion,
                locker.ShardUrl,
                locker.Permission
            )
            {
                SyncStatus = LockerStatus.Empty
            };

            // MakeLocal is awaited first, then the item is refreshed from the API by the new
            // locker's id. Each locker finishes both steps before the next one starts.
            await GetHandler(EventEnum.MakeLocal).Run(newLocker, Enumerable.Empty<SimplifiedNLCloudFile>(), true);
            await _itemKeyService.UpdateItemFromApi(newLocker.LockerId);
        }
    }

    private void FixLockerCloudVersion(List<Locker> locallyFoundLockers, List<CloudLocker> lockers)
    {
        // A local locker is updated when any instruction with its id has a CloudConfigVersion
        // higher than its CloudCryptoVersion. For example, local 2 with instruction 3 is updated,
        // but 3 with 3 is not.
        locallyFoundLockers
            .Where(local =>
                lockers.Any(x =>
                    x.Id == local.LockerId
                    && x.CloudConfigVersion > local.CloudCryptoVersion))
            .AsParallel()
            .ForAll(
                x =>
                {
                    // PLINQ's ForAll may call UpdateLocalCryptoVersion concurrently. Each call
                    // catches and logs its own exception, so one failure does not abort the others
                    // through an AggregateException.
                    try
                    {
                        _configurationManager.UpdateLocalCryptoVersion(x);
                    }
                    catch (Exception e)
                    {
                        _logger.Warning("Unable to fix locker cloud version", e, MelranexLoggerScope.LockersReconciler);
                    }
                }
            );
    }

    private async Task DeleteLockers(List<Locker> locallyFoundLockers, List<CloudLocker> lockers)
    {
        // Only local lockers matched to a Delete instruction by id are handled; Delete
        // instructions whose ids have no local locker are ignored.
        var shareableLockersForUser =
            locallyFoundLockers.Intersect(
                       lockers,
                       (local, cloud) => cloud.Instruction == InstructionEnum.Delete && cloud.Id == local.LockerId
                   )
                   .ToArray();

        foreach (var itemToDelete in shareableLockersForUser)
        {
            // Both service members are delegates that may be unassigned, so each is null-checked
            // and skipped when missing. The order is: unmount, then mark the locker Notexisting in
            // the tray, then delete it with true passed.
            if (_lockerService.UnmountLockerAndMountNext != null)
                await _lockerService.UnmountLockerAndMountNext(itemToDelete);

            _trayLockerManager.UpdateLockerSyncStatus(itemToDelete, LockerStatus.Notexisting);

            if (_lockerService.DeleteLocker != null)
                await _lockerService.DeleteLocker(itemToDelete, true);
        }
    }

    private async Task RenameLockers(List<Locker> locallyFoundLockers, List<CloudLocker> lockers)
    {
        var renamedLockers = locallyFoundLockers
                             .Intersect(
                                 lockers,
                                 (local, cloud) => cloud.Instruction == InstructionEnum.Rename &&
                                                   cloud.Id == local.LockerId
                             )
                             .ToArray();

        foreach (var item in renamedLockers)
        {
            // The target name comes from the first instruction in the list with the same id,
            // whatever its kind, and is put into extended container form before LocalRename.
            var newLockerDirectoryName =
                LockerContainerPath.Extended(lockers.First(cl => cl.Id == item.LockerId).Name);
            await _lockerService.LocalRename(item, newLockerDirectoryName);
        }
    }
    /// <summary>
    /// Builds each Locker the same way as OffloadLockers, with the same path, type and owner but
    /// without SyncStatus. Each one is passed to UpdateRemoteInfo in turn, and nothing is created
    /// locally.
    /// </summary>
    private async Task UpdateRemoteItems(List<CloudLocker> lockersToUpdate)
    {
        foreach (var locker in lockersToUpdate)
        {
            var path = LockerContainerPath.Extended(
                IO.PathCombine(
                    SettingsManager.CloudLockerPath,
                    locker.Id.ToString(),
                    locker.Name
                )
            );

            var lockerType = path.GetLockerType(_currentUser.User.Id);

            var newLocker = new Locker(
                locker.Id,
                Guid.Empty,
                lockerType,
                path,
                DateTime.Now,
                _currentUser.User.Id,
                locker.CloudConfigVersion,
                locker.ShardUrl,
                locker.Permission
            );

            await _lockerService.UpdateRemoteInfo(newLocker);
        }
    }

    private void ShareLockers(List<CloudLocker> lockers)
    {
        // ShardUrl and UserUuid come from the instruction. In this file only ToLegacyCloudLocker
        // sets UserUuid.
        var shareableLockers = lockers.Where(locker => locker.Instruction == InstructionEnum.Share).ToArray();

        foreach (var locker in shareableLockers)
        {
            _nlSyncClientManager.Share(locker.ShardUrl, locker.Id, locker.UserUuid);
        }
    }

    private void UnshareLockers(List<CloudLocker> lockers)
    {
        // Mirrors ShareLockers for Unshare instructions. Both call the sync client synchronously,
        // one locker at a time.
        var unshareableLockers = lockers.Where(locker => locker.Instruction == InstructionEnum.Unshare).ToArray();

        foreach (var locker in unshareableLockers)
        {
            _nlSyncClientManager.UnShare(locker.ShardUrl, locker.Id, locker.UserUuid);
        }
    }

    private void RemoveItemsAccess(List<CloudLocker> lockers)
    {
        var removeAccessToLockers = lockers.Where(locker => locker.Instruction == InstructionEnum.RemovedAccess)
                                           .ToArray();

        foreach (var locker in removeAccessToLockers)
        {
            // The tray copy is looked up by id, and an instruction with no tray locker does
            // nothing. A found locker gets accessibility flag true and status Loaded.
            var localLocker = _trayLockerManager.FindLocker(locker.Id);
            if (localLocker is null)
                continue;
            
            _trayLockerManager.UpdateLockerAccessibility(localLocker.LockerId, true);
            _trayLockerManager.UpdateLockerSyncStatus(localLocker, LockerStatus.Loaded);
        }
    }

    /// <summary>
    /// Gets a list of cloud lockers from the locker manager
    /// </summary>
    /// <returns>A list of cloud lockers</returns>
    private IEnumerable<Locker> GetCloudLockers() => _trayLockerManager.Lockers.Where(x => x.IsCloudLocker());

    /// <summary>
    /// Checks if an API locker is not deleted and not pending
    /// </summary>
    /// <param name="apiLocker">A <see cref="VaultSharableItem"/></param>
    /// <returns>True if the locker is not deleted and not pending, false otherwise</returns>
    private static bool IsApiLockerNotDeletedAndNotPending(VaultSharableItem apiLocker)
    {
        // Both decrypt loops use this filter. Besides the two deletion stamps and the PENDING
        // status, it requires an ItemKey, which lets later code read ItemKey.ItemAcls without a
        // null check.
        return apiLocker.ItemDeletedAt == null &&
               apiLocker.IdentityKeyItemDeletedAt == null &&
               apiLocker.ItemKey != null &&
               apiLocker.ItemKey.Status != ItemShareStatusEnum.PENDING;
    }

    /// <summary>
    /// A legacy sync locker supplies only id, name and instruction. Shard URL and user UUID come
    /// from the current user, and CloudConfigVersion is fixed at 2, which ReconcileLockersFromApi's
    /// filter on local lockers (above 2 only) would exclude.
    /// </summary>
    private CloudLocker ToLegacyCloudLocker(NLCloudLocker legacyLocker)
    {
        return new CloudLocker
        {
            Id = legacyLocker.Id,
            Name = legacyLocker.Name,
            Instruction = legacyLocker.Instruction,
            ShardUrl = _currentUser.User.CloudUri,
            UserUuid = _currentUser.User.Uuid,
            CloudConfigVersion = 2
        };
    }
}
