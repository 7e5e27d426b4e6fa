/*
 * Builds update requests for a locker's existing vault items and sends them to the items API. Each
 * public method reads the server time once. It then builds a decrypted value, either a file tree
 * with thumbnail metadata and version, or a locker definition. The request helper turns the target
 * item plus that value into an update request. All requests go out in a single UpdateItems call
 * carrying that same timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.VaultManager;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data;
using EvriLix.VaultManager.Contracts;
using EvriLix.VaultManager.Helpers;
using EvriLix.VaultManager.Models.Update;
using EvriLix.VaultManager.Models.Values;

namespace EvriLix.VaultManager.Services;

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

    /// <summary>
    /// Updates thumbnails metadata inside tree item value. This method does not touch thumbnail blobs.
    /// </summary>
    public async Task UpdateThumbnailBlobMetadata(Locker locker, ThumbnailMetadata thumbnailMetadata)
    {
        // The same timestamp goes into the request and into UpdateItems, so the request and the
        // batch carry one time.
        var timestamp = _serverTimeService.GetServerTime();
        // The tree is rebuilt from the locker's current Files and FileTreeVersion, and only Icons
        // takes the new metadata. The whole tree value is rewritten even though only thumbnail
        // metadata changes.
        var tree = new DecryptedLockerFileTree()
        {
            Tree = locker.Files.Select(Mapper.ToDecryptedLockerFile),
            Icons = Mapper.ToTreeFileThumbnail(thumbnailMetadata),
            Version = locker.FileTreeVersion
        };
        var updateRequest = _itemRequestHelper.GetItemUpdateRequest(
            locker.TreeItem,
            tree,
            timestamp);
        await _itemsApiService.UpdateItems(new[] { updateRequest }, timestamp);
    }

    /// <summary>
    /// Each dictionary entry yields one request against that locker's TreeItem. An empty dictionary
    /// still results in an UpdateItems call with an empty array.
    /// </summary>
    public async Task UpdateTreeItems(Dictionary<Locker, IEnumerable<FileTreeNode>> lockerToTreeDictionary)
    {
        var timestamp = _serverTimeService.GetServerTime();

        // ToArray builds every request before the await, and all of them share one timestamp.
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
        // The current definition is decrypted first so its other fields can be copied over,
        // leaving LockerName as the only change. Any property not copied here gets its default
        // value in the new definition.
        var lockerItemValue = await _valueDecryptor.GetFolderValue(lockerToUpdate.DefinitionItem);
        var updatedLockerItemValue = new DecryptedLockerDefinition()
        {
            ConfigVersion = lockerItemValue.ConfigVersion,
            Keys = lockerItemValue.Keys,
            CryptoConfigVersion = lockerItemValue.CryptoConfigVersion,
            Guid = lockerItemValue.Guid,
            LockerName = newName,
            MarkedForDeletion = lockerItemValue.MarkedForDeletion,
            ShardUrl = lockerItemValue.ShardUrl,
        };
        // A rename updates the DefinitionItem, not the TreeItem.
        var updateRequest = _itemRequestHelper.GetItemUpdateRequest(
            lockerToUpdate.DefinitionItem,
            updatedLockerItemValue,
            timestamp);

        await _itemsApiService.UpdateItems(new[] { updateRequest }, timestamp);
    }
}
