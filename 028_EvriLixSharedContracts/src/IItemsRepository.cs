/*
 * Reads vault items asynchronously: all items, locker items, locker metadata without values, or
 * items by id.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public interface IItemsRepository
{
    Task<VaultItem[]> GetAllItems();

    Task<VaultItem[]> GetLockerItems();

    Task<VaultItemWithoutValue[]> GetLockerItemsMetadata();

    Task<VaultItem[]> GetItems(Guid[] itemIds);
}
