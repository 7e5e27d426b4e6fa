/*
 * Shares a locker with a set of recipients, and completes earlier shares to addresses that have
 * since set up an account. Share loads the locker's vault item and builds a base request. It then
 * lets every registered aggregator fill that same request at once, stamps the chosen permissions
 * on every key and pending entry, and sends it. Share ends by returning the item's share list as
 * re-read from the API. As a MediatR handler for a master password entry or a new pending-share
 * event, it starts CreateSharesForNewUsers without waiting for it to finish.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using ZetaLongPaths;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Keys;
using EvriLix.Core.UserSession;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Models.Vault.Keys;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data.Tray.Events;
using EvriLix.Data.Tray.Events.NotificationCenter;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.Share.Contracts;
using EvriLix.Share.Models;

namespace EvriLix.Share.Services
{
    public class LockerShareCreateService :
        ILockerShareCreateService,
        INotificationHandler<ItemShareNewPendingEventReceived>,
        INotificationHandler<MasterPasswordEntered>
    {
        private readonly IMelranexLogger _logger;
        private readonly IItemKeyService _itemKeyService;
        private readonly IShareRequestAggregator[] _shareRequestAggregators;
        private readonly IShareApiClient _apiClient;
        private readonly ISharableItemDataConverter _sharableItemDataConverter;
        private readonly ITaskManager _taskManager;
        private readonly ICurrentUser _currentUser;
        private readonly IShareKeysRetriever _shareKeysRetriever;
        private readonly IKeyChainManager _keyChainManager;

        public LockerShareCreateService(
            IItemKeyService itemKeyService,
            IShareRequestAggregator[] shareRequestAggregators,
            IShareApiClient apiClient,
            ISharableItemDataConverter sharableItemDataConverter,
            ITaskManager taskManager,
            ICurrentUser currentUser,
            IShareKeysRetriever shareKeysRetriever,
            IKeyChainManager keyChainManager,
            IMelranexLogger logger
        )
        {
            _itemKeyService = itemKeyService;
            _shareRequestAggregators = shareRequestAggregators;
            _apiClient = apiClient;
            _sharableItemDataConverter = sharableItemDataConverter;
            _taskManager = taskManager;
            _currentUser = currentUser;
            _shareKeysRetriever = shareKeysRetriever;
            _keyChainManager = keyChainManager;

            _logger = logger;
        }

        public async Task<Result<SharableItemData[]>> Share(Locker shareLocker, string[] recipients, AclEnum permissions)
        {
            var item = await _itemKeyService.GetApiItem(shareLocker.LockerId);

            var request = GetBaseShareRequest(shareLocker.ContainerNameUnextended(), item);

            // All aggregators get the same request object and run at once; each adds keys or
            // pending entries and reports a bool for whether it contributed.
            var taskLibrary = _shareRequestAggregators.Select(agg => agg.Aggregate(request, item, recipients));

            var results = await Task.WhenAll(taskLibrary);

            // Fails only when every aggregator returned false, e.g. [false, false] fails while
            // [false, true] continues. With no aggregators, All over an empty array is true, so
            // the call fails.
            if (results.All(t => !t))
            {
                return Result.Fail<SharableItemData[]>("");
            }

            // Permissions are set after aggregation, overwriting any value an aggregator put on
            // these entries.
            request.Pending.ForEach(a => a.Permissions = permissions);
            request.Keys.ForEach(a => a.Permissions = permissions);

            var result = await _apiClient.ShareItem(new[] { request });

            if (!result.Success)
            {
                return Result.Fail<SharableItemData[]>("");
            }

            // The result is the full share list rebuilt from the API for this item, not just the
            // recipients added now.
            return Result.Ok(await _sharableItemDataConverter.Convert(item.Id));
        }

        private VaultItemShareRequest GetBaseShareRequest(string lockerName, VaultSharableItem item)
        {
            // The sharer identity comes from the loaded keychain, so KeyChain must be non-null
            // when this runs.
            return new VaultItemShareRequest
            {
                ItemId = item.Id,
                Email = _currentUser.User.Email,
                LockerName = lockerName,
                SharerIdentityId = _keyChainManager.KeyChain.Guid,
                Keys = new List<VaultItemShareKey>(),
                Pending = new List<VaultItemPendingShare>()
            };
        }

        /// <summary>
        /// Completes the shares this user made to addresses without an account: the API returns
        /// them with the public keys of the receivers who have joined since, and each gets its key
        /// share under the receiver's matching key.
        /// </summary>
        private async Task CreateSharesForNewUsers()
        {
            var pendingResponse = await _apiClient.GetPendingShares(new VaultPendingSharesWithKeys
            {
                Type = ItemShareStatus.Pending,
                SharerUserId = _currentUser.User.Id,
                IncludeKeys = true
            });
            // A failed lookup ends the run with no log entry.
            if (!pendingResponse.Success)
            {
                return;
            }

            // Only live pending shares for which the API returned receiver keys are processed.
            foreach (var pendingShare in pendingResponse.Value.Where(p => !p.DeletedAt.HasValue && p.Keys != null))
            {
                var item = await _itemKeyService.GetApiItem(pendingShare.ItemId);

                // Keys are limited to those under the invited address, so a key for another
                // address cannot be used for this share.
                var keys = pendingShare.Keys.Where(k => k.Email == pendingShare.Email).ToArray();
                var shareKeys = await _shareKeysRetriever.GetShareKeys(item, keys);
                // No usable key means the receiver can't be served yet; the pending share stays as
                // it is.
                if (shareKeys.Length == 0)
                {
                    continue;
                }

                var lockerName = await _itemKeyService.DecryptItem<ItemContainerKeys>(item);
                // If the item can't be decrypted, the request goes out with a null locker name
                // rather than being skipped.
                var request = GetBaseShareRequest(lockerName.Success ? lockerName.Value.LockerName : null, item);
                request.Keys.AddRange(shareKeys);

                var result = await _apiClient.ShareItem(new[] { request });
                if (!result.Success)
                {
                    // A failed share is logged and the loop moves on to the next pending share.
                    _logger.Error($"Failed to share locker {pendingShare.ItemId} with a new user: {result.Error}");
                }
            }
        }

        public Task Handle(MasterPasswordEntered notification, CancellationToken cancellationToken)
        {
            // Not awaited: the handler returns at once, and any exception thrown inside the task
            // does not reach the MediatR caller.
            CreateSharesForNewUsers();
            
            return Task.CompletedTask;
        }

        public Task Handle(ItemShareNewPendingEventReceived notification, CancellationToken cancellationToken)
        {
            CreateSharesForNewUsers();

            return Task.CompletedTask;
        }
    }
}
