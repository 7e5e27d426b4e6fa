/*
 * Deletes a locker's items in one API call: the optional request folder item, then the tree item,
 * then the definition item. All requests share one server timestamp, used both in each action
 * signature and in the DeleteItems call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.VaultManager.Models.Delete;

namespace EvriLix.VaultManager;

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

    public async Task DeleteLocker(Locker locker)
    {
        // One timestamp for every request, so each action signature and the batch call carry the
        // same time.
        var timestamp = _serverTimeService.GetServerTime();
        var itemsToDelete = new List<ItemDeleteRequest>();
        // All requests are built before the call; if the user key pair is locked or an item lacks
        // its private key, the helper throws and nothing is deleted.
        var definitionItemRequest = _itemRequestHelper.GetItemDeleteRequest(locker.DefinitionItem, timestamp);
        var treeItemRequest = _itemRequestHelper.GetItemDeleteRequest(locker.TreeItem, timestamp);
        // A locker without a request folder item sends only two requests.
        var requestFolderItemRequest = locker.RequestFolderItem is not null
                                       ? _itemRequestHelper.GetItemDeleteRequest(locker.RequestFolderItem, timestamp)
                                       : null;
        if (requestFolderItemRequest is not null)
        {
            itemsToDelete.Add(requestFolderItemRequest);
        }

        itemsToDelete.Add(treeItemRequest);
        itemsToDelete.Add(definitionItemRequest);

        // keep this order since this items could be linked to each other, so api can reject some deletion requests.
        await _itemsApiService.DeleteItems(itemsToDelete.ToArray(), timestamp);
    }
}
