/*
 * Deletes a locker by building signed delete requests for its items and sending them to the items
 * API in one batch call.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.VaultManager;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.VaultManager.Contracts;
using EvriLix.VaultManager.Models.Delete;

namespace EvriLix.VaultManager.Services;

internal class ItemDeleteService : IItemDeleteService
{
    private readonly IItemsApiService _itemsApiService;
    private readonly IItemRequestHelper _itemRequestHelper;
    private readonly IServerTimeService _serverTimeService;

    public ItemDeleteService(IItemsApiService itemsApiService, IItemRequestHelper itemRequestHelper, IServerTimeService serverTimeService)
    {
        _itemRequestHelper = itemRequestHelper;
        _itemsApiService = itemsApiService;
        _serverTimeService = serverTimeService;
    }
    /// <summary>
    /// All requests are built before anything is sent, so if the user key pair is locked or an item
    /// lacks its encrypted private key, GetItemDeleteRequest throws and no item is deleted.
    /// </summary>
    public async Task DeleteLocker(Locker locker)
    {
        // One server time value feeds every action signature and the request timestamp header, so
        // they agree.
        var now = _serverTimeService.GetServerTime();
        var lockerDeleteRequests = new List<ItemDeleteRequest>();
        var definitionItem = _itemRequestHelper.GetItemDeleteRequest(locker.DefinitionItem, now);
        var treeItem = _itemRequestHelper.GetItemDeleteRequest(locker.TreeItem, now);
        // The request folder item is optional and only deleted when present; the batch order is
        // request folder, then tree, then definition item.
        var lockedInfoRequest = locker.RequestFolderItem is not null ? _itemRequestHelper.GetItemDeleteRequest(locker.RequestFolderItem, now) : null;
        if (lockedInfoRequest is not null)
        {
            lockerDeleteRequests.Add(lockedInfoRequest);
        }
        lockerDeleteRequests.Add(treeItem);
        lockerDeleteRequests.Add(definitionItem);
        await _itemsApiService.DeleteItems([.. lockerDeleteRequests], now);
    }
}
