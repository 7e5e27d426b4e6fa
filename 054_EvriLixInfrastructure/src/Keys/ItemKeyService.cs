/*
 * Fetches vault items from the API, resolves each item's active key, and keeps a time-limited
 * cache of items by id along with a memoized root locker. Reads try the cache first and fall back
 * to the API. A single-item API read refreshes its cache entry and raises ItemCacheUpdated, while
 * the locker listing replaces the whole cache and raises ItemsCacheUpdated. Creation, update and
 * decryption are handed to services resolved from the Autofac container on each call.
 * Share-accept, share-reject and item-update notifications from MediatR start a background
 * re-fetch of the affected item, after which listeners are told according to its type.
 */
using Autofac;
using MediatR;
using EvriLix.Api.Contracts;
using EvriLix.Api.Contracts.Items;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Keys;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data.Tray.Events.Cloud;
using EvriLix.Data.Tray.Events.NotificationCenter;
using EvriLix.Infrastructure.Keys.Contracts;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;
using System.Threading.Tasks;
using System;
using EvriLix.Data.Models.Vault;
using EvriLix.Core.UserSession;
using EvriLix.Data.Enums;
using EvriLix.Api;
using System.Threading;
using System.Linq;
using Melranex.Communication.Ipc.Cache;

namespace EvriLix.Infrastructure.Keys
{
    /// <summary>
    /// Serves item reads and also handles the three item notifications listed below; those handlers
    /// only queue a refresh and return at once.
    /// </summary>
    [AppScope(Scope.SharedInstance, true, AppUsing.Tray)]
    public class ItemKeyService :
        IItemKeyService,
        INotificationHandler<ItemShareAcceptEventReceived>,
        INotificationHandler<ItemShareRejectEventReceived>,
        INotificationHandler<ItemUpdateEventReceived>
    {
        private readonly IApiClient _apiClient;
        private readonly IComponentContext _componentContext;
        private readonly IKeyChainManager _keyChainManager;
        private readonly IMediator _mediator;
        private readonly ICurrentUser _currentUser;
        private readonly IClientGrpcShareEventsBroadcaster _clientGrpcShareEventsBroadCaster;
        private readonly IItemKeyResolver _itemKeyResolver;
        private readonly IMelranexLogger _logger;

        /// <summary>
        /// Memoized root locker, set by GetRootFolder from the cache or the API; ClearCache resets
        /// it, and so does SetCacheItems, since it calls ClearCache.
        /// </summary>
        private VaultSharableItem _rootFolder;

        /// <summary>
        /// Entries expire after the configured cache lifetime, so GetVaultItem may go back to the
        /// API even for an item seen before.
        /// </summary>
        private readonly CacheDictionary<Guid, VaultSharableItem> _itemCache = new CacheDictionary<Guid, VaultSharableItem>(
            Data.Defaults.Constants.CacheLifeTime
        );

        /// <summary>
        /// ItemCacheUpdated fires for each single item stored, and ItemsCacheUpdated after a locker
        /// listing replaces the cache; OptionItemUpdated and ItemUpdated fire only from
        /// UpdateItemFromApi.
        /// </summary>
        public event EventHandler<VaultSharableItem> ItemCacheUpdated;
        public event EventHandler<VaultSharableItem[]> ItemsCacheUpdated;
        public event EventHandler<VaultSharableItem> OptionItemUpdated;
        public event EventHandler<VaultSharableItem> ItemUpdated;

        public ItemKeyService(
            ICurrentUser currentUser,
            IApiClient apiClient,
            IComponentContext componentContext,
            IMediator mediator,
            IKeyChainManager keyChainManager,
            IClientGrpcShareEventsBroadcaster clientGrpcShareEventsBroadCaster,
            IItemKeyResolver itemKeyResolver,
            IMelranexLogger logger
        )
        {
            _currentUser = currentUser;
            _apiClient = apiClient;
            _componentContext = componentContext;
            _keyChainManager = keyChainManager;
            _mediator = mediator;
            _clientGrpcShareEventsBroadCaster = clientGrpcShareEventsBroadCaster;
            _itemKeyResolver = itemKeyResolver;
            _logger = logger;
        }

        public Task<VaultSharableItem[]> GetLockerItems()
        {
            return GetLockerItems(false);
        }

        public Task<VaultSharableItem[]> GetLockerItemsWithDeleted()
        {
            return GetLockerItems(true);
        }

        public Task<VaultSharableItem> GetApiItemOrThrow(Guid itemId)
        {
            return GetItemFromTheApi(itemId);
        }

        /// <summary>
        /// Same fetch as GetApiItemOrThrow, but any exception, including the ApiException from a
        /// failed response, becomes null; GetVaultItem and UpdateItemFromApi treat null as not
        /// found.
        /// </summary>
        public async Task<VaultSharableItem> GetApiItem(Guid itemId)
        {
            try
            {
                return await GetItemFromTheApi(itemId);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The create service is resolved from the container on each call rather than injected
        /// through the constructor.
        /// </summary>
        public async Task<Result> CreateItem(object value, Guid itemId = default, ItemType itemType = ItemType.Locker)
        {
            var itemCreateService = _componentContext.Resolve<IItemCreateService>();
            return await itemCreateService.CreateItem(value, itemId, itemType);
        }

        public async Task<Result> CreateRootFolder()
        {
            var itemCreateService = _componentContext.Resolve<IItemCreateService>();
            // Unlike CreateItem, the id is always freshly generated and the type is always Locker.
            return await itemCreateService.CreateItem(string.Empty, Guid.NewGuid(), ItemType.Locker);
        }

        /// <summary>
        /// Returns null when the user has no organization key. Otherwise it looks in order at the
        /// memoized field, then the cached items, then a fresh locker listing. The root is the
        /// first locker whose resolved active key has an empty folder id. A root found through the
        /// API is memoized but not added to the item cache.
        /// </summary>
        public async Task<VaultSharableItem> GetRootFolder()
        {
            if (_currentUser.User?.OrganizationKey == null)
            {
                return null;
            }

            if (_rootFolder != null)
            {
                return _rootFolder;
            }

            var folderItem = _itemCache.Values.FirstOrDefault(item => item.ActiveItemKey != null && item.ActiveItemKey.FolderId.IsEmpty() && item.Type == ItemType.Locker);
            if (folderItem != null)
            {
                _rootFolder = folderItem;
                return folderItem;
            }

            // GetItems throws ApiException on failure, so a failed listing propagates instead of
            // yielding null.
            var itemFolders = await GetItems(new[] { ItemType.Locker });

            // Lockers whose active key could not be resolved are skipped.
            var rootFolder = itemFolders.FirstOrDefault(item => item.ActiveItemKey != null && item.ActiveItemKey.FolderId.IsEmpty());
            if (rootFolder != null)
            {
                _rootFolder = rootFolder;
                return rootFolder;
            }

            return null;
        }

        public async Task<Result<T>> GetOptionItem<T>()
        {
            // Takes the first Option item from the API and decrypts it. A missing option item
            // gives a failed result, while a failed API call still throws from GetItems.
            var result = await GetApiOptionItem();

            if (result.Success)
            {
                return await DecryptItem<T>(result.Value);
            }

            return Result.Fail<T>("");
        }

        public async Task<Result<VaultSharableItem>> GetApiOptionItem()
        {
            var items = await GetItems(new[] { ItemType.Option });
            if (items != null && items.Length > 0)
            {
                return Result.Ok(items.First());
            }

            return Result.Fail<VaultSharableItem>("");
        }

        public async Task<Result<T>> GetItem<T>(Guid itemId)
        {
            // Served from the cache when present, otherwise from the API; a failed fetch comes
            // back as null and becomes a failed result.
            var item = await GetVaultItem(itemId);
            if (item == null)
            {
                return Result.Fail<T>("");
            }

            return await DecryptItem<T>(item);
        }

        public async Task<Result<T>> DecryptItem<T>(VaultSharableItem item)
        {
            if (item == null)
            {
                return Result.Fail<T>("");
            }

            // Decryption goes through ItemDecryptionService, resolved from the container by its
            // concrete type.
            return await _componentContext.Resolve<ItemDecryptionService>().Decrypt<T>(item);
        }

        private void RemoveItemFromCache(Guid itemId)
        {
            if (_itemCache.ContainsKey(itemId))
            {
                _itemCache.Remove(itemId);
            }
        }

        public async Task<Result> UpdateItem(object newValue, Guid itemId)
        {
            var itemUpdateService = _componentContext.Resolve<IItemUpdateService>();
            return await itemUpdateService.Update(newValue, itemId);
        }

        /// <summary>
        /// Lists non-deleted items of the given types for the keychain's identity. Each returned
        /// item has its active key resolved in place, but nothing is cached here.
        /// </summary>
        public async Task<VaultSharableItem[]> GetItems(ItemType[] types)
        {
            var request = new GetItemsRequest
            {
                IdentityId = _keyChainManager.KeyChain.IdentityId,
                ItemType = types,
                WithDeletedItems = 0
            };

            // The token cancels the API call once the configured timeout has passed, and it is
            // disposed when the method ends.
            using var cts = new CancellationTokenSource(Data.Defaults.Constants.TimeoutTime);
            var response = await _apiClient.GetItems(request, cts.Token);

            if (!response.Success)
            {
                _logger.Error($"Failed getting items from API: {response.Error}");
                throw new ApiException(response.Error);
            }

            // Materialized first so that the key resolution below changes the same instances that
            // are returned.
            var items = response.Value.ToArray();

            foreach (var item in items)
            {
                _itemKeyResolver.ResolveActiveItemKey(item);
            }

            return items;
        }

        public async Task<VaultSharableItem?> GetVaultItem(Guid itemId)
        {
            if (_itemCache.TryGetValue(itemId, out var item))
            {
                return item;
            }

            return await GetApiItem(itemId);
        }

        /// <summary>
        /// Secret fields are requested too. On failure the cached entry is dropped before throwing,
        /// so later GetVaultItem calls go back to the API instead of serving it.
        /// </summary>
        private async Task<VaultSharableItem> GetItemFromTheApi(Guid itemId)
        {
            var response = await _apiClient.GetItemById(itemId, new SingleItemRequest
            {
                IncludeSecretFields = true
            });

            if (!response.Success)
            {
                _logger.Error($"Failed getting item by id from API: {response.Error}");
                RemoveItemFromCache(itemId);
                throw new ApiException(response.Error);
            }

            var item = response.Value;

            // Items without keys are cached as returned, with no active key resolved.
            if (item.Keys != null)
            {
                _itemKeyResolver.ResolveActiveItemKey(item);
            }

            UpdateCacheItem(item);

            return item;
        }

        /// <summary>
        /// Fire-and-forget: the refresh runs through TaskRunner, so the notification handlers
        /// complete immediately.
        /// </summary>
        private void UpdateItemAfterNotification(Guid itemId)
        {
            TaskRunner.Run<Guid>(UpdateItemFromApi, itemId);
        }

        /// <summary>
        /// Re-fetches the item, which also refreshes its cache entry, and fans out by type. Lockers
        /// go to the gRPC share broadcaster, folders publish LockerItemUpdated for their containing
        /// id, and options raise OptionItemUpdated. Every fetched item then raises ItemUpdated, and
        /// a failed fetch ends silently.
        /// </summary>
        public async Task UpdateItemFromApi(Guid itemId)
        {
            var item = await GetApiItem(itemId);

            if (item == null)
            {
                return;
            }

            switch (item.Type)
            {
                case ItemType.Locker:
                    _clientGrpcShareEventsBroadCaster.NotifyLockerItemUpdated(item.Id);
                    break;
                case ItemType.Folder:
                    var lockerId = GetFolderItemId(item);
                    await SyncLocker(lockerId);
                    break;
                case ItemType.Option:
                    OptionItemUpdated?.Invoke(this, item);
                    break;
            }

            ItemUpdated?.Invoke(this, item);
        }

        private void UpdateCacheItem(VaultSharableItem item)
        {
            // If already in the cache then remove it to update it
            if (_itemCache.ContainsKey(item.Id))
            {
                _itemCache.Remove(item.Id);
            }

            _itemCache.Add(item.Id, item);
            // Raised on every single-item store, including replacements of an existing entry.
            ItemCacheUpdated?.Invoke(this, item);
        }

        /// <summary>
        /// Queries the API on every call; an API failure throws instead of returning false.
        /// </summary>
        public async Task<bool> ItemsOfTypeExist(ItemType itemType)
        {
            var items = await GetItems(new[] { itemType });
            return items?.Any() == true;
        }

        public void ClearCache()
        {
            // Resetting the root along with the items makes the next GetRootFolder search again.
            _rootFolder = null;
            _itemCache.Clear();
        }

        /// <summary>
        /// Replaces the whole cache, root folder included, with the given items; ToDictionary
        /// throws if two items share an id.
        /// </summary>
        private void SetCacheItems(VaultSharableItem[] items)
        {
            ClearCache();

            _itemCache.AddRange(items.ToDictionary(item => item.Id, item => item));
            ItemsCacheUpdated?.Invoke(this, items);
        }

        private async Task SyncLocker(Guid lockerId)
        {
            await _mediator.Publish(new LockerItemUpdated(lockerId));
        }

        /// <summary>
        /// Requests both lockers and items, with deleted ones included when the flag converts to 1
        /// rather than 0.
        /// </summary>
        private async Task<VaultSharableItem[]> GetLockerItems(bool withDeletedItems)
        {
            var request = new GetItemsRequest
            {
                IdentityId = _keyChainManager.KeyChain.IdentityId,
                ItemType = new[] { ItemType.Locker, ItemType.Item },
                WithDeletedItems = Convert.ToInt32(withDeletedItems)
            };

            using var cts = new CancellationTokenSource(Data.Defaults.Constants.TimeoutTime);
            var response = await _apiClient.GetItems(request, cts.Token);

            if (!response.Success)
            {
                _logger.Error($"Failed getting items from API: {response.Error}");
                throw new ApiException(response.Error);
            }

            // Only lockers are kept, even though files are requested as well.
            var lockers = response.Value.Where(i => i.Type == ItemType.Locker);

            // Only lockers that carry keys get an active key resolved.
            foreach (var item in lockers.Where(i => i.Keys != null))
            {
                _itemKeyResolver.ResolveActiveItemKey(item);
            }

            // Only lockers with a resolved active key go into the cache, but the returned array
            // keeps all lockers. For example, with three lockers where one's active key stays
            // null, the cache holds two and the caller gets three.
            SetCacheItems(lockers.Where(i => i.ActiveItemKey != null).ToArray());

            return lockers.ToArray();
        }

        /// <summary>
        /// Prefers the active key's folder id, then the folder id of the first key whose sharer
        /// email equals its recipient email ignoring case, and otherwise Guid.Empty. For example,
        /// with no active key and keys [A shared to B, A shared to A], the second key's folder id
        /// is used.
        /// </summary>
        private Guid GetFolderItemId(VaultSharableItem item)
        {
            return item.ActiveItemKey?.FolderId ??
                   item.Keys.FirstOrDefault(k => k.SharerEmail.EqualsIgnoringCase(k.Email))?.FolderId ??
                   Guid.Empty;
        }

        /// <summary>
        /// These three handlers only schedule a refresh of the named item and ignore the
        /// cancellation token.
        /// </summary>
        public Task Handle(ItemUpdateEventReceived notification, CancellationToken cancellationToken)
        {
            UpdateItemAfterNotification(notification.UpdatedItemId);
            return Task.CompletedTask;
        }

        public Task Handle(ItemShareAcceptEventReceived notification, CancellationToken cancellationToken)
        {
            UpdateItemAfterNotification(notification.ItemId);
            return Task.CompletedTask;
        }

        public Task Handle(ItemShareRejectEventReceived notification, CancellationToken cancellationToken)
        {
            UpdateItemAfterNotification(notification.ItemId);
            return Task.CompletedTask;
        }
    }
}
