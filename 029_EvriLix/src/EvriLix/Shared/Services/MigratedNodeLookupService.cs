using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.Migration;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Contracts.VaultManager;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Services;

internal class MigratedNodeLookupService : IMigratedNodeLookupService
{
    private readonly ILockersRepository _lockersRepository;
    private readonly IRalveRiaMigrationManager _migrationManager;
    private readonly ILogger<MigratedNodeLookupService> _logger;
    /// <summary>
    /// Maps a V3 file to its position in the locker's file array; that position is the tree index
    /// ralveria is queried with.
    /// </summary>
    private Dictionary<(Guid LockerId, Guid NodeId), long>? _treeIndexMap;
    private Dictionary<Guid, Guid>? _lockerToVaultItemMap;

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

    /// <summary>
    /// Load all trees once and build indexes for efficient lookup.
    /// This keeps trees alive in memory until disposed.
    /// </summary>
    public async Task LoadTrees(CancellationToken ct)
    {
        // Load all lockers (without child nodes - only headers)
        var allLockers = await _lockersRepository.GetLockers(false);

        // Build index: (LockerId, NodeId) → tree array index
        // Include root: it typically has empty Path but still occupies a slot in the V4 tree array.
        var treeIndexMap = new Dictionary<(Guid LockerId, Guid NodeId), long>();
        var lockerToVaultItemMap = new Dictionary<Guid, Guid>();

        foreach (var locker in allLockers)
        {
            // TryAdd keeps the first vault item for a locker if the same locker id appears twice.
            lockerToVaultItemMap.TryAdd(locker.Id, locker.TreeItem.Id);

            for (var i = 0; i < locker.Files.Length; i++)
            {
                var file = locker.Files[i];
                // The array index i is stored rather than a running counter, so a skipped
                // duplicate still leaves its slot occupied and later indexes stay aligned with the
                // tree.
                if (!treeIndexMap.TryAdd((locker.Id, file.Id), i))
                {
                    _logger.LogWarning(
                        "Duplicate node `{NodeId}` in locker `{LockerId}` at index {Index}, keeping first occurrence",
                        file.Id, locker.Id, i);
                }

                // ralveria and our V3 parser use different subtree-lookup keys for
                // the root item. V3 (and our V4 Thrift walk via sameAsKey) give
                // the root an empty Path, so the root is also indexed under locker.Id.
                if (string.IsNullOrEmpty(file.Path)
                    && file.Type == Data.Enums.LockerItemType.Folder
                    && file.Id != locker.Id)
                {
                    treeIndexMap.TryAdd((locker.Id, locker.Id), i);
                }
            }
        }

        _logger.LogInformation(
            "Loaded {Count} tree entries from {LockerCount} lockers",
            treeIndexMap.Count, allLockers.Length);

        // Both maps are assigned only after they are fully built, so FindMigratedNode never sees a
        // partly filled index.
        _treeIndexMap = treeIndexMap;
        _lockerToVaultItemMap = lockerToVaultItemMap;

        // Runs after the maps are published, so lookups already work even if probing is cancelled
        // or throws.
        var extras = await ProbeForExtras(allLockers, ct);
        RalveRiaExtraEntries = extras;
    }

    /// <summary>
    /// ralveria may hold more tree entries per vault item than the V3 Thrift parser found.
    /// Probe past `v3Files.Length` and warn so we notice during dev rollout.
    /// </summary>
    private async Task<int> ProbeForExtras(Data.Models.Locker[] lockers, CancellationToken ct)
    {
        var totalExtras = 0;

        foreach (var locker in lockers)
        {
            var itemId = locker.TreeItem.Id;
            var v3Count = locker.Files.Length;
            // Starts at the first index past the V3 files; for a locker with 12 files, indexes 12,
            // 13 and so on are probed.
            var probeIdx = v3Count; // also covers V3 root slot when Files[0].Path is empty

            const int probeCap = 100;
            var probed = 0;

            // At most 100 extra indexes are queried per locker; the first miss ends the probe for
            // that locker.
            while (probed < probeCap)
            {
                ct.ThrowIfCancellationRequested();
                var extra = await _migrationManager.FindMigratedNode(itemId, probeIdx, ct);
                if (extra is null)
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
                    extra.NodeId,
                    extra.Reference.JournalId,
                    extra.Reference.Sequence);

                probed++;
                probeIdx++;
            }

            // True only when all 100 probes found an entry, e.g. v3Count 12 leaves probeIdx at
            // 112, so there may be more entries.
            if (probeIdx - v3Count >= probeCap)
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
                totalExtras, lockers.Length);
        }

        return totalExtras;
    }

    /// <summary>
    /// Find V4 node for V3 file identity by doing O(log N) lookup in trees.
    /// Expects LoadTrees() to have been called. Increments VaultItem refCount in ralveria.
    /// </summary>
    public async Task<MigratedNodeLookup> FindMigratedNode(FileIdentity v3Identity, CancellationToken ct)
    {
        // Both maps are set together in LoadTrees, so either being null means trees were never
        // loaded.
        if (_treeIndexMap == null || _lockerToVaultItemMap == null)
        {
            throw new InvalidOperationException("Trees not loaded. Call LoadTrees first.");
        }

        // Checked before the node lookup so a locker with no vault item reports LockerNotInVault
        // rather than NodeNotInTree.
        if (!_lockerToVaultItemMap.TryGetValue(v3Identity.LockerId, out var itemId))
        {
            _logger.LogWarning("No mapping of locker to vault item found for `{LockerId}`, item `{ItemId}`",
                v3Identity.LockerId, v3Identity.Id);
            return MigratedNodeLookup.Missed(MigratedNodeMiss.LockerNotInVault);
        }

        // Find tree index for identity
        if (!_treeIndexMap.TryGetValue((v3Identity.LockerId, v3Identity.Id), out var treeIndex))
        {
            _logger.LogWarning("No tree entry found for node `{NodeId}` in locker `{LockerId}`",
                v3Identity.Id, v3Identity.LockerId);
            return MigratedNodeLookup.Missed(MigratedNodeMiss.NodeNotInTree);
        }

        // Find ref by vaultItemId + treeIndex
        var migratedNode = await _migrationManager.FindMigratedNode(itemId, treeIndex, ct);
        if (migratedNode is null)
        {
            _logger.LogWarning(
                "ralveria has no V4 mapping: V3 NodeId `{V3NodeId}` LockerId `{LockerId}` vaultItemId `{ItemId}` treeIndex {TreeIndex} V3 ModTime {ModTime} — entry likely dropped during V3 tree parsing",
                v3Identity.Id, v3Identity.LockerId, itemId, treeIndex, v3Identity.ModTime);
            return MigratedNodeLookup.Missed(MigratedNodeMiss.MetadataUnavailable);
        }

        return MigratedNodeLookup.Found(migratedNode);
    }
}
