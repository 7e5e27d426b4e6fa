/*
 * Reads vault items from the items API and maps each backend item to a VaultItem or
 * VaultItemWithoutValue. The three listing methods need an assigned current user and throw
 * InvalidOperationException when there is none. They differ in which item types they request and
 * in whether values are included. GetItems fetches by id and does no user check.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts.VaultManager;
using EvriLix.Shared.Contracts.Users;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.VaultManager.Contracts;
using EvriLix.VaultManager.Enums;
using EvriLix.VaultManager.Helpers;

namespace EvriLix.VaultManager.Services;

internal class ItemsRepository : IItemsRepository
{
    private readonly IItemsApiService _itemsApiService;
    private readonly ICurrentUserProvider _currentUserProvider;

    public ItemsRepository(IItemsApiService itemsApiService, ICurrentUserProvider currentUserProvider)
    {
        _itemsApiService = itemsApiService;
        _currentUserProvider = currentUserProvider;
    }

    public async Task<VaultItem[]> GetAllItems()
    {
        var user = _currentUserProvider.User ?? throw new InvalidOperationException("Current user is not assigned.");

        // This listing includes Option items but not RequestFolder, unlike the locker queries
        // below.
        var items = await _itemsApiService.GetItems(new[] { ItemType.Folder, ItemType.Item, ItemType.Option }, user.Uuid);

        return items.Select(i =>
            {
                return i.ToVaultItem();
            })
            .ToArray();
    }

    public async Task<VaultItem[]> GetLockerItems()
    {
        var user = _currentUserProvider.User ?? throw new InvalidOperationException("Current user is not assigned.");

        // Locker items cover the Folder, Item and RequestFolder types.
        var items = await _itemsApiService.GetItems(
            new[] { ItemType.Folder, ItemType.Item, ItemType.RequestFolder },
            user.Uuid);

        return items.Select(i =>
            {
                return i.ToVaultItem();
            })
            .ToArray();
    }

    public async Task<VaultItemWithoutValue[]> GetLockerItemsMetadata()
    {
        var user = _currentUserProvider.User ?? throw new InvalidOperationException("Current user is not assigned.");

        // This uses the same type set as GetLockerItems, but fetches only metadata, with no
        // values.
        var items = await _itemsApiService.GetItemsWithoutValues(
            new[] { ItemType.Folder, ItemType.Item, ItemType.RequestFolder },
            user.Uuid);

        return items.Select(i =>
            {
                return i.ToVaultItemWithoutValue();
            })
            .ToArray();
    }

    public async Task<VaultItem[]> GetItems(Guid[] itemIds)
    {
        // Each id gets its own request, and all requests run concurrently. WhenAll keeps the
        // results in itemIds order, an empty array yields an empty result, and any failed fetch
        // faults the whole task.
        var backendItems = await Task.WhenAll(itemIds.Select(i => _itemsApiService.GetItemWithSecretsById(i)));
        return backendItems
            .Select(i =>
            {
                return i.ToVaultItem();
            })
            .ToArray();
    }
}
