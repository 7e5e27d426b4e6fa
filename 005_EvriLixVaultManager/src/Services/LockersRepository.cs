/*
 * Builds the list of lockers from stored vault items: it loads the items, decrypts each eligible
 * one in parallel, records the lockers whose definition or file tree failed, and joins cloud
 * locker definitions to their file trees by parent id. Loading is either a full reload or, once a
 * large item is cached, a fetch of only the changed and new items. The item cache feeds later
 * loads, while the locker cache and subject are refreshed at the end of GetLockers, so the
 * cached-locker lookups reflect only the last completed call. The corrupted-locker set is rebuilt
 * on each call, first from decryption failures and then from tree processing failures.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.AppSettings;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.VaultManager;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data.Models;
using EvriLix.VaultManager.Contracts;
using EvriLix.VaultManager.Exceptions;
using EvriLix.VaultManager.Extensions;
using EvriLix.VaultManager.Helpers;
using EvriLix.VaultManager.Models.Values;
using OneOf;
using OneOf.Types;
using R3;

namespace EvriLix.VaultManager.Services;

// ReSharper disable once UnusedType.Global ~ Registered on IoC.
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
    /// Byte length above which a cached item value counts as large: 10 * 1024 * 1024 = 10,485,760.
    /// Outside production GetLockers overwrites it from settings on every call.
    /// </summary>
    private int _bigLockerThreshold = 10 * 1024 * 1024; // 10MB

    /// <summary>
    /// Each GetLockers call pushes its whole result array here, so subscribers get full snapshots
    /// rather than changes.
    /// </summary>
    private readonly Subject<Locker[]> _lockerListSubject = new();
    private readonly ConcurrentDictionary<Guid, Locker> _lockerCache = new();
    /// <summary>
    /// Raw items from the last load, keyed by item Id; used both to decide on lazy loading and as
    /// the base that fetched updates are merged into.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, VaultItem> _vaultItemCache = new();

    // ReSharper disable once ContextualLoggerProblem ~ False positive, pulled from IoC.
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

    public Observable<Locker[]> LockersCacheUpdatedObservable => _lockerListSubject.AsObservable();

    public async Task<Locker[]> GetLockers(bool forceReload = false)
    {
        if (!_runtimeInformation.IsProd())
        {
            // For example, a setting of 5 gives 1024 * 1024 * 5 = 5,242,880 bytes.
            _bigLockerThreshold = (int)(1024 * 1024 * _appSettingsRepository.GetBigLockerThresholdMb());
        }

        // Retrieve all vault items.
        VaultItem[] vaultItems = await GetVaultItems(forceReload);

        // Processing:
        // (use ParallelQuery here to avoid unnecessary reorganization)
        (VaultItem Item, OneOf<DecryptedLockerDefinition, DecryptedLockerFileTree, None> Value)[] parallelQuery = await Task.WhenAll(
            GetItemsToDecrypt(vaultItems).AsParallel()
                .Select(async i => (i, await DecryptValue(i)))
        );

        // Filter the ones that failed to be decrypted.
        IEnumerable<(VaultItem Item, OneOf<DecryptedLockerDefinition, DecryptedLockerFileTree, None> Value)> results =
            from x in parallelQuery where x.Value.IsT2 is false select x;

        // Takes the unfiltered results so failures are visible. It clears the corrupted set, so it
        // must run before GetAdjustedTreeItems adds tree processing failures, or those would be
        // wiped.
        ResolveCorruptedLockers(vaultItems, parallelQuery);

        // Split decrypted results based on their types.
        IEnumerable<(DecryptedLockerDefinition Locker, VaultItem Item)> lockerDefinitions =
            from x in results where x.Value.Value is DecryptedLockerDefinition i && i.IsCloudLocker() select (x.Value.AsT0, x.Item);

        (VaultItem Item, DecryptedLockerFileTree FileList)[] treeItems = GetAdjustedTreeItems(
            from x in results where x.Value.Value is DecryptedLockerFileTree select (x.Item, x.Value.AsT1));

        // Inner join on the definition's Guid and the file tree's parent id. A cloud definition
        // with no processed file tree yields no locker, and every matching tree yields talleto
        // each.
        Locker[] lockers = lockerDefinitions.Join(
                treeItems, lockerTuple => lockerTuple.Locker.Guid, listTuple => listTuple.Item.ParentId,
                (lockerDefinition, listTuple) =>
                {
                    // The inbox item whose parent is this definition's item, or null when there is
                    // none; the mapper receives either.
                    VaultItem userInboxTuple = vaultItems.FirstOrDefault(
                        i => i.Type == VaultItemType.InboxData && i.ParentId == lockerDefinition.Item.Id);

                    return Mapper.ToLocker(lockerDefinition.Locker, lockerDefinition.Item, listTuple.Item, listTuple.FileList, userInboxTuple);
                })
            .ToArray();

        // Refresh local cache.
        _lockerCache.Clear();
        foreach (Locker locker in lockers)
        {
            _lockerCache[locker.Id] = locker;
        }

        // Emitted after the cache refresh so a subscriber that calls GetCachedLockers sees the
        // same set.
        _lockerListSubject.OnNext(lockers);

        return lockers;
    }

    /// <summary>
    /// Lazy loading needs a non-forced call and at least one cached value longer than the
    /// threshold. Example: the cache holds 5 items and storage metadata lists 6, one with a higher
    /// ValueVersion; only those 2 items are fetched, and the result is the whole cache of 6.
    /// </summary>
    private async Task<VaultItem[]> GetVaultItems(bool forceReload)
    {
        // Large locker should utilize lazy loading as much as possible.
        bool isLargeLocker = _vaultItemCache.Values.Any(i => i.Value.Length > _bigLockerThreshold);
        if (!forceReload && isLargeLocker && !_vaultItemCache.IsEmpty)
        {
            _logger.LogInformation("Big locker detected, using lazy loading");

            VaultItemWithoutValue[] metaItems = await _itemsRepository.GetLockerItemsMetadata();
            // Fewer metadata entries than cached items falls through to the full reload below.
            if (metaItems.Length < _vaultItemCache.Count)
            {
                // If we have more items in cache than in storage, then it means we're probably deleting an item.
                _logger.LogInformation("Detected deleted lockers, skipping lazy load");
            }
            else
            {
                // A cached item is refetched only when its stored ValueVersion is strictly
                // greater; ids missing from the cache go to itemsToAdd instead.
                VaultItemWithoutValue[] itemsToUpdate = metaItems
                    .Where(i => _vaultItemCache.TryGetValue(i.Id, out VaultItem? item) && item.ValueVersion < i.ValueVersion)
                    .ToArray();

                // Scans all cached values for each metadata entry, so the cost grows with both
                // counts.
                VaultItemWithoutValue[] itemsToAdd = metaItems.Where(i => _vaultItemCache.Values.All(v => v.Id != i.Id)).ToArray();
                _logger.LogInformation(
                    "Lazy loading {Count} out of {TotalCount} items. New items {NewItems}", itemsToUpdate.Length, metaItems.Length,
                    itemsToAdd.Length);
                VaultItem[] updatedItems = await _itemsRepository.GetItems(itemsToUpdate.Concat(itemsToAdd).Select(i => i.Id).ToArray());
                for (int i = 0; i < updatedItems.Length; i++)
                {
                    VaultItem updatedItem = updatedItems[i];
                    // The update delegate replaces any existing entry with the fetched item.
                    _vaultItemCache.AddOrUpdate(updatedItem.Id, updatedItem, (id, item) => updatedItem);
                }

                // A snapshot of the whole cache, so unchanged items are reused without fetching
                // their values.
                return [.. _vaultItemCache.Values];
            }
        }

        _logger.LogInformation("Doing full locker reload, IsForced: {IsForced}", forceReload);
        VaultItem[] vaultItems = await _itemsRepository.GetLockerItems();

        // A full reload replaces the cache entirely so it matches what storage returned.
        _vaultItemCache.Clear();
        foreach (VaultItem vaultItem in vaultItems)
        {
            _vaultItemCache[vaultItem.Id] = vaultItem;
        }

        return vaultItems;
    }

    /// <summary>
    /// Copies the current values; empty until a GetLockers call completes.
    /// </summary>
    public Locker[] GetCachedLockers()
    {
        return _lockerCache.Values.ToArray();
    }

    public bool TryGetCachedLocker(
        Guid lockerId,
        [NotNullWhen(true)] out Locker? locker)
    {
        if (_lockerCache.TryGetValue(lockerId, out var found))
        {
            locker = found;
            return true;
        }

        locker = null;
        return false;
    }

    /// <summary>
    /// Keeps only items with an encrypted private key. It then drops parented items that are inbox
    /// items or children of one. An item with no parent always passes, even an inbox item; for
    /// example, an inbox item with parent P and a file under that inbox are both dropped.
    /// </summary>
    private static VaultItem[] GetItemsToDecrypt(VaultItem[] items)
    {
        var itemsWithContent = items.Where(i => i.EncryptedPrivateKey is not null);

        var requestFilesLookup = new HashSet<Guid>(
            from i in itemsWithContent
            where i.Type == VaultItemType.InboxData
            select i.Id);

        return (from i in itemsWithContent
                where i.ParentId.HasValue is false || (requestFilesLookup.Contains(i.Id) is false &&
                                                       requestFilesLookup.Contains(i.ParentId.Value) is false)
                select i)
            .ToArray();
    }

    /// <summary>
    /// Only trees with a parent are kept. Every processor runs in array order on each tree; if one
    /// throws, the tree is left out and its parent locker is marked corrupted, so that locker
    /// produces no entry in the join. Processors earlier in the array may already have run on that
    /// tree.
    /// </summary>
    private (VaultItem Item, DecryptedLockerFileTree FileList)[] GetAdjustedTreeItems(
        IEnumerable<(VaultItem Item, DecryptedLockerFileTree FileList)> treeItems)
    {
        var result =
            new List<(VaultItem Item, DecryptedLockerFileTree FileList)>();
        foreach ((VaultItem Item, DecryptedLockerFileTree FileList) x in treeItems.Where(i => i.Item.ParentId.HasValue))
        {
            try
            {
                foreach (ITreeItemProcessor itemProcessor in _treeItemProcessors)
                {
                    itemProcessor.Process(x.Item.ParentId!.Value, x.FileList);
                }

                result.Add(x);
            }
            catch (Exception ex)
            {
                _exceptionHandler.HandleAsError(ex, $"Failed to process locker {x.Item.ParentId}. It won't be operable.");
                _corruptedLockersManager.Add(x.Item.ParentId!.Value);
            }
        }

        return result.ToArray();
    }

    /// <summary>
    /// A failed folder marks its own id. A failed file tree marks its parent only if that parent is
    /// among the loaded items. None results of other types, such as InboxData, mark nothing.
    /// </summary>
    private void ResolveCorruptedLockers(
        VaultItem[] items,
        (VaultItem Item, OneOf<DecryptedLockerDefinition, DecryptedLockerFileTree, None> Value)[] decryptionResults)
    {
        _corruptedLockersManager.Clear();
        foreach ((VaultItem item, OneOf<DecryptedLockerDefinition, DecryptedLockerFileTree, None> _) in
                 decryptionResults.Where(r => r.Value.IsT2))
        {
            if (item.Type == VaultItemType.Folder)
            {
                _corruptedLockersManager.Add(item.Id);
            }
            else if (item.Type == VaultItemType.FileTree)
            {
                var locker = items.FirstOrDefault(i => i.Id == item.ParentId);
                if (locker is not null)
                {
                    _corruptedLockersManager.Add(locker.Id);
                }
            }
        }
    }

    /// <summary>
    ///   Routes the value decryption based on the VaultItem type.
    ///   <para>
    ///     Example: We should use file key to decrypt files tree (File Manifest).
    ///   </para>
    /// </summary>
    /// <param name="item">Vault item.</param>
    /// <returns>Decrypted object.</returns>
    private async Task<OneOf<DecryptedLockerDefinition, DecryptedLockerFileTree, None>> DecryptValue(VaultItem item)
    {
        // None is returned both for skipped items and for failures, so callers cannot tell them
        // apart.
        try
        {
            switch (item.Type)
            {
                case VaultItemType.Folder:
                    return await _decryptor.GetFolderValue(item);
                case VaultItemType.FileTree:
                    return await _decryptor.GetFileList(item);
                case VaultItemType.InboxData:
                    // Inbox items are not decrypted. Their None is dropped from the results, and
                    // ResolveCorruptedLockers ignores their type.
                    return new None();
                default:
                    // Any other item type is decrypted as a folder definition.
                    return await _decryptor.GetFolderValue(item);
            }
        }
        catch (ShadowLockerException)
        {
            // Returned without reporting, unlike the general failure below; the item still counts
            // as failed in ResolveCorruptedLockers.
            return new None();
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsError(ex, $"Failed to decrypt an item of `{item.Type}` type. The locker won't be operable.");
            return new None();
        }
    }
}
