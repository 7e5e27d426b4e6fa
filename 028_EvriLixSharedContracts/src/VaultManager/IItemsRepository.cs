using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.Shared.Contracts.VaultManager;

public interface IItemsRepository
{
    /// <summary>
    /// Unlike the locker methods below, this returns all items fully filled.
    /// </summary>
    Task<VaultItem[]> GetAllItems();

    // Note: TreeNodes are not filled in this method to avoid heavy serialization.
    Task<VaultItem[]> GetLockerItems();

    // Note: EncryptedValue, TreeNodes, and ThumbnailMetadata are not filled in this method to avoid heavy serialization.
    Task<VaultItemWithoutValue[]> GetLockerItemsMetadata();

    /// <summary>
    /// Loads only the items whose ids are given.
    /// </summary>
    Task<VaultItem[]> GetItems(Guid[] itemIds);
}
