using System;
using System.Threading.Tasks;

using EvriLix.Core.Functional;
using EvriLix.Data.Enums;
using EvriLix.Data.Models.Vault;

namespace EvriLix.Core.Keys
{
    /// <summary>
    /// The user's vault items (lockers, keys, options, the organization's root folder): fetched,
    /// cached, created, updated and decrypted.
    /// </summary>
    public interface IItemKeyService
    {
        event EventHandler<VaultSharableItem> ItemCacheUpdated;
        event EventHandler<VaultSharableItem[]> ItemsCacheUpdated;
        event EventHandler<VaultSharableItem> OptionItemUpdated;
        event EventHandler<VaultSharableItem> ItemUpdated;

        Task<VaultSharableItem[]> GetLockerItems();

        Task<VaultSharableItem[]> GetLockerItemsWithDeleted();

        Task<VaultSharableItem> GetApiItemOrThrow(Guid itemId);

        /// <summary>
        /// Null when the item can't be fetched.
        /// </summary>
        Task<VaultSharableItem> GetApiItem(Guid itemId);

        Task<Result> CreateItem(object value, Guid itemId, ItemType itemType);

        Task<Result> CreateRootFolder();

        Task<VaultSharableItem> GetRootFolder();

        Task<Result<T>> GetOptionItem<T>();

        Task<Result<VaultSharableItem>> GetApiOptionItem();

        Task<Result<T>> GetItem<T>(Guid itemId);

        Task<Result<T>> DecryptItem<T>(VaultSharableItem item);

        Task<Result> UpdateItem(object newValue, Guid itemId);

        Task<VaultSharableItem[]> GetItems(ItemType[] types);

        Task<VaultSharableItem> GetVaultItem(Guid itemId);

        Task UpdateItemFromApi(Guid itemId);

        Task<bool> ItemsOfTypeExist(ItemType itemType);

        void ClearCache();
    }
}
