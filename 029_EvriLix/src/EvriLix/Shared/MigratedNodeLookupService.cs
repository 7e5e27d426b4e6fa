/*
 * Resolves V3 files to migrated nodes. LoadTrees must run first: it reads every locker and builds
 * two maps, one from (locker id, file id) to the file's position in the locker's file list and one
 * from locker id to its tree item id. It publishes both maps and then probes for extra entries
 * past each list's end. FindMigratedNode uses the two maps to pick the vault item id and index,
 * then asks the migration manager for the node. It returns a found result or one of three miss
 * kinds: locker unknown, node not in the V3 tree, or migrated node absent.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Shared;

/// <summary>
/// Maps a V3 (locker id, node id) pair to the node's index in the locker's file list. It then asks
/// ralveria for the migrated node by vault item id and that index.
/// </summary>
internal class MigratedNodeLookupService : IMigratedNodeLookupService
{
    private readonly ILockersRepository _lockersRepository;
    private readonly IRalveRiaMigrationManager _migrationManager;
    private readonly ILogger<MigratedNodeLookupService> _logger;

    /// <summary>
    /// Null until LoadTrees has run; the value is the file's position in the locker's file list.
    /// </summary>
    private Dictionary<(Guid LockerId, Guid NodeId), long>? _treeIndexMap;
    /// <summary>
    /// Maps a locker id to its tree item id, which is passed to the migration manager as the vault
    /// item id.
    /// </summary>
    private Dictionary<Guid, Guid>? _lockerToVaultItemMap;

    /// <summary>
    /// Zero before LoadTrees; afterwards the number of (locker, node) entries, including the extra
    /// root aliases added in LoadTrees.
    /// </summary>
    public int Count => _treeIndexMap?.Count ?? 0;
    public int RalveRiaExtraEntries { get; private set; }

    public MigratedNodeLookupService(
        ILockersRepository lockersRepository,
        IRalveRiaMigrationManager migrationManager,
        ILogger<MigratedNodeLookupService> logger)
    {
        _lockersRepository = lockersRepository;
        _migrationManager = migrationManager;
        _logger = logger;
    }

    public async Task LoadTrees(CancellationToken ct)
    {
        Locker[] lockers = await _lockersRepository.GetLockers(false);

        var treeMap = new Dictionary<(Guid, Guid), long>();
        var lockerToItemMap = new Dictionary<Guid, Guid>();
        foreach (Locker locker in lockers)
        {
            // TryAdd keeps the first tree item id if a locker id repeats.
            lockerToItemMap.TryAdd(locker.Id, locker.TreeItem.Id);
            for (var index = 0; index < locker.Files.Length; index++)
            {
                LockerFile file = locker.Files[index];
                // The first index wins; for example, files [A, B, A] in locker L map (L,A) to 0
                // and (L,B) to 1, and the second A is only logged.
                if (!treeMap.TryAdd((locker.Id, file.Id), index))
                {
                    _logger.LogWarning(
                        "Duplicate node `{NodeId}` in locker `{LockerId}` at index {Index}, keeping first occurrence",
                        file.Id,
                        locker.Id,
                        index);
                }

                // A locker-type entry with an empty path whose id differs from the locker's is
                // also registered under the locker's own id. A lookup using the locker id as the
                // node id then finds that entry's index, and only the first such entry counts.
                if (string.IsNullOrEmpty(file.Path) && file.Type == LockerItemType.Locker && file.Id != locker.Id)
                {
                    treeMap.TryAdd((locker.Id, locker.Id), index);
                }
            }
        }

        _logger.LogInformation("Loaded {Count} tree entries from {LockerCount} lockers", treeMap.Count, lockers.Length);

        // The maps are published before probing, so a cancelled probe still leaves them usable
        // while RalveRiaExtraEntries keeps its earlier value.
        _treeIndexMap = treeMap;
        _lockerToVaultItemMap = lockerToItemMap;

        int totalExtras = await ProbeForExtras(lockers, ct);
        RalveRiaExtraEntries = totalExtras;
    }

    /// <summary>
    /// Probes ralveria at indexes from the V3 file count upward. Each hit is an entry ralveria has
    /// beyond the V3 tree. It stops at the first miss or after 100 hits per locker. For example,
    /// with 5 files, hits at 5 and 6 and a miss at 7 add 2.
    /// </summary>
    private async Task<int> ProbeForExtras(Locker[] lockers, CancellationToken ct)
    {
        var totalExtras = 0;

        foreach (Locker locker in lockers)
        {
            Guid itemId = locker.TreeItem.Id;
            var v3Count = locker.Files.Length;
            var probeIdx = v3Count;
            var probed = 0;
            while (probed < 100)
            {
                // Cancellation throws OperationCanceledException out of LoadTrees.
                ct.ThrowIfCancellationRequested();
                Node? migrated = await _migrationManager.FindMigratedNode(itemId, probeIdx, ct);
                if (migrated is null)
                {
                    break;
                }

                totalExtras++;
                _logger.LogWarning(
                    "ralveria has unexpected entry beyond V3 tree: locker `{LockerId}` vaultItemId `{ItemId}` V3 count {V3Count} probedIndex {ProbedIndex} V4 NodeId {V4NodeId} V4 JournalId {JournalId} V4 Sequence {Sequence}",
                    locker.Id,
                    itemId,
                    v3Count,
                    probeIdx,
                    migrated.NodeId,
                    migrated.Reference.JournalId,
                    migrated.Reference.Sequence);
                probed++;
                probeIdx++;
            }
            // probeIdx advances only on a hit, so this difference equals the hits for this locker
            // and reaches 100 only when the cap, not a miss, ended the loop.
            if (probeIdx - v3Count >= 100)
            {
                _logger.LogWarning(
                    "ralveria extra-entries probe hit limit for locker `{LockerId}` vaultItemId `{ItemId}` (V3 count {V3Count}, probed up to {LastIndex} — stopping to avoid unbounded scan)",
                    locker.Id,
                    itemId,
                    v3Count,
                    probeIdx - 1);
            }
        }

        if (totalExtras > 0)
        {
            _logger.LogWarning(
                "ralveria had {TotalExtras} entries beyond V3 tree across {LockerCount} lockers — C# and ralveria disagree on tree size",
                totalExtras,
                lockers.Length);
        }

        return totalExtras;
    }

    public async Task<MigratedNodeLookup> FindMigratedNode(FileIdentity v3Identity, CancellationToken ct)
    {
        // Both maps are set together in LoadTrees, so either being null means trees were never
        // loaded.
        if (_treeIndexMap is null || _lockerToVaultItemMap is null)
        {
            throw new InvalidOperationException("Trees not loaded. Call LoadTrees first.");
        }

        // The locker is checked first; an unknown locker reports LockerUnknown even if the node id
        // is also unknown.
        if (!_lockerToVaultItemMap.TryGetValue(v3Identity.LockerId, out Guid itemId))
        {
            _logger.LogWarning(
                "No mapping of locker to vault item found for `{LockerId}`, item `{ItemId}`",
                v3Identity.LockerId,
                v3Identity.Id);
            return MigratedNodeLookup.Missed(MigratedNodeMiss.LockerUnknown);
        }

        if (!_treeIndexMap.TryGetValue((v3Identity.LockerId, v3Identity.Id), out long treeIndex))
        {
            _logger.LogWarning(
                "No tree entry found for node `{NodeId}` in locker `{LockerId}`",
                v3Identity.Id,
                v3Identity.LockerId);
            return MigratedNodeLookup.Missed(MigratedNodeMiss.NodeInV3Tree);
        }

        // Relies on ralveria numbering entries in the same order as the V3 file list.
        Node? migratedNode = await _migrationManager.FindMigratedNode(itemId, treeIndex, ct);
        // The index was found in V3 but the migration manager returned nothing at that position.
        if (migratedNode is null)
        {
            _logger.LogWarning(
                "ralveria has no V4 mapping: V3 NodeId `{V3NodeId}` LockerId `{LockerId}` vaultItemId `{ItemId}` treeIndex {TreeIndex} V3 ModTime {ModTime} — entry likely dropped during V3 tree parsing",
                v3Identity.Id,
                v3Identity.LockerId,
                itemId,
                treeIndex,
                v3Identity.ModTime);
            return MigratedNodeLookup.Missed(MigratedNodeMiss.MigratedNodeAbsent);
        }

        return MigratedNodeLookup.Found(migratedNode);
    }
}
