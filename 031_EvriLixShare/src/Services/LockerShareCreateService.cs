using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using ZetaLongPaths;
using EvriLix.Core.Converters;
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
    /// <summary>
    /// Creates locker shares. On master password entry and on each new pending-share event it also
    /// completes pending shares for users who have joined since.
    /// </summary>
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
            var item = await _itemKeyService.GetApiItem(shareLocker.VaultItem.Id);

            var request = GetBaseShareRequest(shareLocker.Name, item);

            // Each aggregator adds its own recipients into the shared request; the aggregators run
            // concurrently and all mutate the same request lists.
            var taskLibrary = _shareRequestAggregators.Select(agg => agg.Aggregate(request, item, recipients));

            var results = await Task.WhenAll(taskLibrary);

            // The share fails only when every aggregator reports false; one success is enough to
            // go on.
            if (results.All(t => !t))
            {
                return Result<SharableItemData[]>.Fail("");
            }

            // The chosen permissions are set after aggregation so that they override whatever the
            // aggregators put in.
            request.Pending.ForEach(a => a.Permissions = permissions);
            request.Keys.ForEach(a => a.Permissions = permissions);

            var result = await _apiClient.Share(request);

            if (!result.Success)
            {
                return Result<SharableItemData[]>.Fail("");
            }

            // The entries are rebuilt from a fresh fetch of the item so that they include the
            // shares just created.
            return Result<SharableItemData[]>.Ok(await _sharableItemDataConverter.Convert(item.Id));
        }

        private VaultItemShareRequest GetBaseShareRequest(string lockerName, VaultSharableItem item)
        {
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
        /// Runs in three passes over the same pending list: a pending share is re-sent for each
        /// entry, then a key share is created for entries with a wrapped key, then every entry is
        /// acknowledged whatever the outcome.
        /// </summary>
        private async Task CreateSharesForNewUsers()
        {
            var pendingResponse = await _apiClient.GetPendingItems();
            if (!pendingResponse.Success)
            {
                return;
            }

            // Process pending
            foreach (var pendingShare in pendingResponse.Value)
            {
                // IdentityKeyId.Value and item.ItemKey are read without checks, so a pending entry
                // without them throws and ends the whole run.
                var item = await _itemKeyService.GetApiItem(pendingShare.ItemId);

                var result = await _apiClient.Share(new VaultItemShareRequest()
                {
                    ItemId = pendingShare.ItemId,
                    Pending = new List<VaultItemPendingShare>()
                    {
                        new VaultItemPendingShare()
                        {
                            Acls = pendingShare.Permissions,
                            Email = pendingShare.Email,
                            IdentityKeyId = pendingShare.IdentityKeyId.Value,
                            Permissions = pendingShare.Permissions,
                            DerivedLockerKey = item.ItemKey.DerivedLockerKey,
                        }
                    }
                });

                if (result.Success)
                {
                    await _apiClient.AckMarkPendingProcessedAsync(pendingShare.Id);
                }
            }
            
            // Process pending with keys 
            foreach (var pendingShare in pendingResponse.Value.Where(p => p.WrappedLockerKey.HasValue))
            {
                var item = await _itemKeyService.GetApiItem(pendingShare.ItemId);

                var pubKeysResponse = await _apiClient.GetPublicKeys(pendingShare.Email);
                if (!pubKeysResponse.Success)
                {
                    continue;
                }

                // Only public keys whose e-mail matches exactly are passed on, so a public key is
                // used only by the recipient it was fetched for.
                var keys = pubKeysResponse.Value.Where(k => k.Email == pendingShare.Email).ToList();
                var shareKeysResult = _shareKeysRetriever.Retrieve(keys, item);
                if (!shareKeysResult.Success)
                {
                    continue;
                }

                // Entries whose recipient has no usable public key are skipped, but they are still
                // acknowledged in the last pass.
                var wrappedLockerKey = shareKeysResult.Value.Where(x => x.PublicKey.Email == pendingShare.Email)
                    .FirstOrDefault();
                if (wrappedLockerKey == null)
                {
                    continue;
                }
                
                var result = await _apiClient.Share(new VaultItemShareRequest()
                {
                    ItemId = pendingShare.ItemId,
                    Keys = new List<VaultItemShareKey>()
                    {
                        new VaultItemShareKey()
                        {
                            Acls = pendingShare.Permissions,
                            Permissions = pendingShare.Permissions,
                            DerivedLockerKey = item.ItemKey.DerivedLockerKey,
                            Email = pendingShare.Email,
                            IdentityKeyId = wrappedLockerKey.PublicKey.IdentityKeyId,
                            SenderPublicKey = item.LockerOwner.IdentityKey,
                            SigningKey = wrappedLockerKey.SigningKey,
                            WrappedLockerKey = pendingShare.WrappedLockerKey,
                        }
                    }
                });

                if (result.Success)
                {
                    await _apiClient.AckMarkPendingProcessedAsync(pendingShare.Id);
                }
            }

            // Process remaining items
            foreach (var pendingWithKeys in pendingResponse.Value)
            {
                await _apiClient.AckMarkPendingProcessedAsync(pendingWithKeys.Id);
            }
        }

        public Task Handle(MasterPasswordEntered notification, CancellationToken cancellationToken)
        {
            // Called without await, so the share work runs in the background; its exceptions are
            // not seen by the handler and the event completes at once.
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
