/*
 * Turns stored vault items into Locker objects, caches them and publishes each new list.
 * GetLockers first fetches items through GetVaultItems, which either reloads everything or, when a
 * cached item is over the big-locker threshold, fetches only new or newer items. It then decrypts
 * the filtered items in parallel, marks failed lockers as corrupted, and runs the tree processors
 * over the file trees. Finally it joins locker definitions to their trees and replaces the locker
 * cache. ResolveCorruptedLockers must run before GetAdjustedTreeItems, because it clears the
 * corrupted set that the tree step adds to.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using OneOf;
using OneOf.Types;
using R3;
using EvriLix.VaultManager.Models.Values;
using EvriLix.VaultManager.Helpers;
using EvriLix.VaultManager.Exceptions;
using EvriLix.VaultManager.Extensions;

namespace EvriLix.VaultManager;

internal class LockersRepository : ILockersRepository
{
    private readonly IValueDecryptor _decryptor;
    private readonly IItemsRepository _itemsRepository;
    private readonly IExceptionHandler<LockersRepository> _exceptionHandler;
    private readonly ICorruptedLockersManager _corruptedLockersManager;
    private readonly ITreeItemProcessor[] _treeItemProcessors;
    private readonly IAppSettingsRepository _appSettingsRepository;
    private readonly IRuntimeInformation _runtimeInformation;
    private readonly ILogger<LockersRepository> _logger;
    /// <summary>
    /// Default is 10 * 1024 * 1024 = 10,485,760, compared against each cached item's Value.Length;
    /// outside production GetLockers overwrites it on every call.
    /// </summary>
    private int _bigLockerThreshold = 10 * 1024 * 1024;

    /// <summary>
    /// Emits the same array that GetLockers returns, once per successful call.
    /// </summary>
    private readonly Subject<Locker[]> _lockerListSubject = new();
    /// <summary>
    /// Keyed by Locker.Id and rebuilt from scratch on each GetLockers pass, so lockers absent from
    /// the latest pass disappear.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, Locker> _lockerCache = new();
    /// <summary>
    /// Raw vault items keyed by Id; lazy loading compares its ValueVersion values against fresh
    /// metadata.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, VaultItem> _vaultItemCache = new();

    public LockersRepository(
        IValueDecryptor decryptor,
        IItemsRepository itemsRepository,
        IExceptionHandler<LockersRepository> exceptionHandler,
        ICorruptedLockersManager corruptedLockersManager,
        ITreeItemProcessor[] treeItemProcessors,
        IAppSettingsRepository appSettingsRepository,
        IRuntimeInformation runtimeInformation,
        ILogger<LockersRepository> logger)
    {
        _decryptor = decryptor;
        _itemsRepository = itemsRepository;
        _exceptionHandler = exceptionHandler;
        _corruptedLockersManager = corruptedLockersManager;
        _treeItemProcessors = treeItemProcessors;
        _appSettingsRepository = appSettingsRepository;
        _runtimeInformation = runtimeInformation;
        _logger = logger;
    }

    /// <summary>
    /// Exposed through AsObservable so subscribers can observe lockers but cannot push values into
    /// the subject.
    /// </summary>
    public Observable<Locker[]> LockersCacheUpdatedObservable => _lockerListSubject.AsObservable();

    public async Task<Locker[]> GetLockers(bool forceReload = false)
    {
        if (!_runtimeInformation.IsProd())
        {
            // Recomputed before GetVaultItems so the lazy-load check uses the current setting,
            // e.g. a setting of 2 gives 2,097,152.
            _bigLockerThreshold = (int)(1024 * 1024 * _appSettingsRepository.GetBigLockerThresholdMb());
        }

        // Every item that passes GetItemsToDecrypt is decrypted concurrently; Task.WhenAll waits
        // for all of them, and a failure yields None rather than an exception.
        VaultItem[] vaultItems = await GetVaultItems(forceReload);

        (VaultItem, OneOf<DecryptedLockerDefinition, DecryptedLockerFileTree, None>)[] itemValues = await Task.WhenAll(GetItemsToDecrypt(vaultItems)
            .AsParallel()
            .Select(
                async x => (x, await DecryptValue(x))));

        // Drops None results: failed decryptions and request-file properties, which DecryptValue
        // skips on purpose.
        IEnumerable<(VaultItem, OneOf<DecryptedLockerDefinition, DecryptedLockerFileTree, None>)> decryptionResults = itemValues
            .Where(v => !v.Item2.IsT2);

        // Receives the full results, including None entries, because those are exactly the
        // failures it marks.
        ResolveCorruptedLockers(vaultItems, itemValues);

        // Only definitions that report IsCloudLocker become lockers; other decrypted definitions
        // are discarded here.
        IEnumerable<(DecryptedLockerDefinition, VaultItem)> lockerDefs = decryptionResults
            .Where(x => x.Item2.Value is DecryptedLockerDefinition { } i && i.IsCloudLocker())
            .Select(x => (x.Item2.AsT0, x.Item1));

        (VaultItem, DecryptedLockerFileTree)[] trees = GetAdjustedTreeItems(decryptionResults
            .Where(x => x.Item2.Value is DecryptedLockerFileTree)
            .Select(x => (x.Item1, x.Item2.AsT1)));

        // Inner join of the decrypted definition Guid to the tree item's ParentId: a locker with
        // no surviving tree is dropped, and two trees under one locker would produce two lockers.
        Locker[] lockers = lockerDefs
            .Join(trees,
                lockerTuple => lockerTuple.Item1.Guid,
                listTuple => listTuple.Item1.ParentId,
                (lockerDefinition, listTuple) =>
                {
                    // Searches the unfiltered vaultItems, because GetItemsToDecrypt excludes child
                    // request-file items. The icon is matched by the definition's vault item Id,
                    // not by its decrypted Guid.
                    VaultItem? iconItem = vaultItems.FirstOrDefault(i =>
                        i.Type == VaultItemType.RequestFilesProperties &&
                        i.ParentId == lockerDefinition.Item2.Id);

                    return Mapper.ToLocker(lockerDefinition.Item1, lockerDefinition.Item2, listTuple.Item1, listTuple.Item2, iconItem);
                })
            .ToArray();

        _lockerCache.Clear();
        foreach (Locker locker in lockers)
        {
            _lockerCache[locker.Id] = locker;
        }

        _lockerListSubject.OnNext(lockers);

        return lockers;
    }

    /// <summary>
    /// Lazy loading of lockers. We first get all items (just metadata, no values) and then download only the ones that have changed.
    /// </summary>
    private async Task<VaultItem[]> GetVaultItems(bool forceReload)
    {
        // With an empty cache this is false, so the first call always takes the full-reload path.
        bool isBigLocker = _vaultItemCache.Values.Any(i => i.Value.Length > _bigLockerThreshold);
        if (!forceReload && isBigLocker && !_vaultItemCache.IsEmpty)
        {
            _logger.LogInformation("Big locker detected, using lazy loading");

            VaultItemWithoutValue[] vaultItemMetas = await _itemsRepository.GetLockerItemsMetadata();

            // A cached item missing from the metadata means something was deleted; lazy loading
            // only adds or replaces entries and would keep the deleted items, so this case falls
            // through to the full reload, which clears the cache.
            if (_vaultItemCache.Keys.Except(vaultItemMetas.Select(m => m.Id)).Any())
            {
                _logger.LogInformation("Detected deleted lockers, skipping lazy load");

                // It's faster to do the full request, we just need to reprocess the locker
            }
            else
            {
                // Example: cache holds A at version 1 and B at version 2; metadata lists A at
                // version 2, B at version 2 and C. A is updated, C is new, and only A and C are
                // fetched.
                VaultItemWithoutValue[] updatedLocker = vaultItemMetas.Where(i => _vaultItemCache.TryGetValue(i.Id, out VaultItem? item) && item.ValueVersion < i.ValueVersion).ToArray();
                VaultItemWithoutValue[] newItems = vaultItemMetas.Where(i => _vaultItemCache.Values.All(v => v.Id != i.Id)).ToArray();
                _logger.LogInformation("Lazy loading {Count} out of {TotalCount} items. New items {NewItems}", updatedLocker.Length, vaultItemMetas.Length, newItems.Length);

                VaultItem[] itemsWithValues = await _itemsRepository.GetItems(updatedLocker.Concat(newItems).Select(i => i.Id).ToArray());

                for (int i = 0; i < itemsWithValues.Length; i++)
                {
                    VaultItem updatedItem = itemsWithValues[i];

                    // This is not atomic, but it's fine, we can update the item versions later
                    _vaultItemCache.AddOrUpdate(updatedItem.Id, updatedItem, (id, item) => updatedItem);
                }

                // Returns the whole cache, so unchanged items are still processed downstream.
                return _vaultItemCache.Values.ToArray();
            }
        }

        // Reached when the reload is forced, when no cached item exceeds the threshold, or when
        // deletions were detected.
        _logger.LogInformation("Doing full locker reload, IsForced: {IsForced}", forceReload);
        VaultItem[] vaultItems = await _itemsRepository.GetLockerItems();

        // Cleared before refilling so items removed on the server do not linger for later lazy
        // loads.
        _vaultItemCache.Clear();
        foreach (VaultItem item in vaultItems)
        {
            _vaultItemCache[item.Id] = item;
        }

        return vaultItems;
    }

    /// <summary>
    /// A snapshot of the last GetLockers result; it is empty before the first call.
    /// </summary>
    public Locker[] GetCachedLockers()
        => _lockerCache.Values.ToArray();

    /// <summary>
    /// Reads only the cache, without fetching; it returns false until GetLockers has produced the
    /// locker.
    /// </summary>
    public bool TryGetCachedLocker(Guid lockerId, [NotNullWhen(true)] out Locker? locker)
    {
        if (_lockerCache.TryGetValue(lockerId, out Locker? item))
        {
            locker = item;
            return true;
        }

        locker = null;
        return false;
    }

    /// <summary>
    /// Keeps items that carry an EncryptedPrivateKey, then drops child request-file items and their
    /// own children. Example: request-file R under locker L, with child X under R; R and X are
    /// dropped and L is kept. A root item is always kept, even a root request-file item, which
    /// DecryptValue then turns into None.
    /// </summary>
    private static VaultItem[] GetItemsToDecrypt(VaultItem[] items)
    {
        IEnumerable<VaultItem> itemsWithContent = items.Where(i => i.EncryptedPrivateKey is not null);

        IEnumerable<Guid> requestFileIds = itemsWithContent
            .Where(i => i.Type == VaultItemType.RequestFilesProperties)
            .Select(i => i.Id);
        var requestFilesLookup = new HashSet<Guid>(requestFileIds);

        return itemsWithContent
            .Where(i => i.ParentId is null || (!requestFilesLookup.Contains(i.Id) && !requestFilesLookup.Contains(i.ParentId.Value)))
            .ToArray();
    }

    /// <summary>
    /// Trees without a ParentId are silently skipped. Every processor runs on each tree in order,
    /// and if any processor throws, the tree is excluded and its parent locker is marked corrupted,
    /// so the join later drops that locker.
    /// </summary>
    private (VaultItem, DecryptedLockerFileTree)[] GetAdjustedTreeItems(IEnumerable<(VaultItem, DecryptedLockerFileTree)> treeItems)
    {
        var processedTree = new List<(VaultItem, DecryptedLockerFileTree)>();

        foreach ((VaultItem, DecryptedLockerFileTree) item in treeItems.Where(i => i.Item1.ParentId is not null))
        {
            try
            {
                foreach (ITreeItemProcessor f in _treeItemProcessors)
                {
                    f.Process(item.Item1.ParentId!.Value, item.Item2);
                }

                processedTree.Add(item);
            }
            catch (Exception e)
            {
                // Guid.ParentId is bang here because it's filtered out with Where earlier.
                _exceptionHandler.HandleAsError(e, $"Failed to process locker {item.Item1.ParentId}. It won't be operable.", true);
                _corruptedLockersManager.Add(item.Item1.ParentId!.Value);
            }
        }

        return processedTree.ToArray();
    }

    /// <summary>
    /// Rebuilds the corrupted set from this pass's decryption failures. A failed LockerProperties
    /// item marks its own Id, and a failed FileTree marks its parent's Id only when the parent is
    /// among the items. Failures of other types mark nothing.
    /// </summary>
    private void ResolveCorruptedLockers(VaultItem[] items, (VaultItem, OneOf<DecryptedLockerDefinition, DecryptedLockerFileTree, None>)[] decryptionResults)
    {
        _corruptedLockersManager.Clear();

        foreach ((VaultItem item, OneOf<DecryptedLockerDefinition, DecryptedLockerFileTree, None> r) in decryptionResults
                     .Where(r => r.Item2.IsT2))
        {
            switch (item.Type)
            {
                case VaultItemType.LockerProperties:
                    _corruptedLockersManager.Add(item.Id);
                    break;
                case VaultItemType.FileTree:
                    {
                        // Find the locker item for this file list item
                        VaultItem? lockerItem = items.FirstOrDefault(i => i.Id == item.ParentId);
                        if (lockerItem is not null)
                        {
                            _corruptedLockersManager.Add(lockerItem.Id);
                        }

                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Unknown item types are decrypted as folder values. Each failure becomes None, so one bad
    /// item cannot abort the whole Task.WhenAll in GetLockers.
    /// </summary>
    private async Task<OneOf<DecryptedLockerDefinition, DecryptedLockerFileTree, None>> DecryptValue(VaultItem item)
    {
        try
        {
            return item.Type switch
            {
                VaultItemType.LockerProperties => await _decryptor.GetFolderValue(item),
                VaultItemType.FileTree => await _decryptor.GetFileList(item),
                VaultItemType.RequestFilesProperties => default(None), // This is supported but not decrypted here
                _ => await _decryptor.GetFolderValue(item)
            };
        }
        catch (ShadowLockerException)
        {
            // This event happens when there are missing keys, we can ignore that because the locker is being synced by
            // a different user and updated shortly. Also, we can get some keys after a network timeout.
            return default(None);
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e, $"Failed to decrypt an item of `{item.Type}` type. The locker won't be operable.", true);
            return default(None);
        }
    }
}
