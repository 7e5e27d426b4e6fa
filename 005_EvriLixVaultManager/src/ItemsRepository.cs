/*
 * Loads vault items for the current user through the items API and maps each backend item to a
 * vault model. Bulk methods need an assigned current user and filter by item type. The full set
 * includes Option, the locker sets include RequestFolder, and one locker variant skips values and
 * secrets. Fetching by id issues one request per id.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.VaultManager.Helpers;

namespace EvriLix.VaultManager;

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
        // Throws before any request is made if no user is assigned.
        var currentUser = _currentUserProvider.User ?? throw new InvalidOperationException("Current user is not assigned.");

        var backendItems = await _itemsApiService.GetItems(
            new[] { ItemType.Folder, ItemType.Item, ItemType.Option },
            currentUser.Uuid);

        var items = backendItems
            .Select(i => Mapper.ToVaultItem(i))
            .ToArray();

        return items;
    }

    public async Task<VaultItem[]> GetLockerItems()
    {
        var currentUser = _currentUserProvider.User ?? throw new InvalidOperationException("Current user is not assigned.");

        var backendItems = await _itemsApiService.GetItems(
            new[] { ItemType.Folder, ItemType.Item, ItemType.RequestFolder },
            currentUser.Uuid);

        return backendItems.Select(i => Mapper.ToVaultItem(i)).ToArray();
    }

    public async Task<VaultItemWithoutValue[]> GetLockerItemsMetadata()
    {
        var currentUser = _currentUserProvider.User ?? throw new InvalidOperationException("Current user is not assigned.");

        var backendItems = await _itemsApiService.GetItemsWithoutValues(
            new[] { ItemType.Folder, ItemType.Item, ItemType.RequestFolder },
            currentUser.Uuid);

        return backendItems.Select(i => Mapper.ToVaultItemWithoutValue(i)).ToArray();
    }

    public async Task<VaultItem[]> GetItems(Guid[] itemIds)
    {
        // The Select is lazy, and Task.WhenAll starts one request per id at once with no limit.
        // Duplicate ids are fetched twice, and any single failure faults the whole call. Results
        // keep the input order, and an empty array returns an empty result.
        var idRequestTasks = itemIds.Select(i => _itemsApiService.GetItemWithSecretsById(i));
        var items = await Task.WhenAll(idRequestTasks);

        return items
            .Select(i => Mapper.ToVaultItem(i))
            .ToArray();
    }
}
