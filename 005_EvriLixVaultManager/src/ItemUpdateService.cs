/*
 * Writes changed locker data back to the backend as item updates. Each method reads the server
 * time once and builds a decrypted payload: a file tree with thumbnail icons, or a locker
 * definition. The request helper turns the payload into an update request for the target item. The
 * batch then goes to the items API's UpdateItems with the same timestamp. Tree updates target the
 * locker's TreeItem, while a rename targets its DefinitionItem.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.VaultManager.Models.Values;
using EvriLix.VaultManager.Helpers;

namespace EvriLix.VaultManager;

internal class ItemUpdateService : IItemUpdateService
{
    private readonly IItemsApiService _itemsApiService;
    private readonly IValueDecryptor _valueDecryptor;
    private readonly IItemRequestHelper _itemRequestHelper;
    private readonly IServerTimeService _serverTimeService;
    private readonly ITreeItemUpdatesReporter _treeItemUpdatesReporter;
    private readonly ILogger<ItemUpdateService> _logger;

    public ItemUpdateService(
        IItemsApiService itemsApiService,
        IItemRequestHelper itemRequestHelper,
        IValueDecryptor valueDecryptor,
        IServerTimeService serverTimeService,
        ITreeItemUpdatesReporter treeItemUpdatesReporter,
        ILogger<ItemUpdateService> logger)
    {
        _itemRequestHelper = itemRequestHelper;
        _valueDecryptor = valueDecryptor;
        _itemsApiService = itemsApiService;
        _serverTimeService = serverTimeService;
        _treeItemUpdatesReporter = treeItemUpdatesReporter;
        _logger = logger;
    }

    public async Task UpdateThumbnailBlobMetadata(Locker locker, ThumbnailMetadata thumbnailMetadata)
    {
        // The same timestamp goes to the request helper and to UpdateItems, which sends it as the
        // X-Authorization-Timestamp header, so the request body and the header carry one instant.
        var timestamp = _serverTimeService.GetServerTime();
        // The file tree keeps the locker's current files and replaces only the thumbnail metadata
        // with the value passed in. Version is copied unchanged, because this method never
        // increments it.
        var lockerFileTree = new DecryptedLockerFileTree()
        {
            Tree = locker.Files.Select(Mapper.ToDecryptedLockerFile),
            Icons = Mapper.ToTreeFileThumbnail(thumbnailMetadata),
            Version = locker.FileTreeVersion,
        };

        var itemData = _itemRequestHelper.GetItemUpdateRequest(locker.TreeItem, lockerFileTree, timestamp);

        await _itemsApiService.UpdateItems(new[] { itemData }, timestamp);
    }

    /// <summary>
    /// Each dictionary entry becomes one update request, built from the given tree nodes and the
    /// locker's own stored ThumbnailsMetadata. All of them are sent in a single UpdateItems call.
    /// If the serialized batch exceeds the size limit, UpdateItems throws before sending, so no
    /// locker is updated. An empty dictionary sends an empty array.
    /// </summary>
    public async Task UpdateTreeItems(Dictionary<Locker, IEnumerable<FileTreeNode>> lockerToTreeDictionary)
    {
        var timestamp = _serverTimeService.GetServerTime();

        var updateRequests = lockerToTreeDictionary.Select(kvp =>
        {
            var tree = new DecryptedLockerFileTree()
            {
                Tree = kvp.Value.Select(i => i.ToDecryptedLockerFile()),
                Icons = Mapper.ToTreeFileThumbnail(kvp.Key.ThumbnailsMetadata),
                Version = kvp.Key.FileTreeVersion
            };
            return _itemRequestHelper.GetItemUpdateRequest(
                kvp.Key.TreeItem,
                tree,
                timestamp);
        }).ToArray();

        await _itemsApiService.UpdateItems(updateRequests, timestamp);
    }

    public async Task UpdateLockerName(Locker lockerToUpdate, string newName)
    {
        var timestamp = _serverTimeService.GetServerTime();
        // The current definition is decrypted and copied field by field, with only LockerName
        // replaced. The object initializer leaves any property not listed at its default, so a
        // property added to the definition must also be copied here or the rename would drop it.
        var lockerDefinition = await _valueDecryptor.GetFolderValue(lockerToUpdate.DefinitionItem);
        var newLockerDefinition = new DecryptedLockerDefinition
        {
            ConfigVersion = lockerDefinition.ConfigVersion,
            Keys = lockerDefinition.Keys,
            CryptoConfigVersion = lockerDefinition.CryptoConfigVersion,
            Guid = lockerDefinition.Guid,
            LockerName = newName,
            MarkedForDeletion = lockerDefinition.MarkedForDeletion,
            ShardUrl = lockerDefinition.ShardUrl,
        };

        var itemData = _itemRequestHelper.GetItemUpdateRequest(lockerToUpdate.DefinitionItem, newLockerDefinition, timestamp);

        await _itemsApiService.UpdateItems(new[] { itemData }, timestamp);
    }
}
