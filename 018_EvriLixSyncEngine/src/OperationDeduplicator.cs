using Microsoft.Extensions.Logging;
using EvriLix.Shared.Data;
using System.Threading;

namespace EvriLix.SyncEngine;

/// <summary>
/// Deduplicates in-flight operations per item identity and dedup class.
/// Multiple callbacks may register the same <see cref="FileId"/> concurrently;
/// later registrations merge into the owning entry and mark it for
/// reconciliation on finish.
/// </summary>
internal sealed class OperationDeduplicator(ILogger<OperationDeduplicator> logger)
{
    /// <summary>
    /// Returns the dedup key for an operation type. All operations implementing
    /// <see cref="IExclusiveItemPush"/> share one class so they deduplicate
    /// against each other.
    /// </summary>
    public static Type DedupClassOf(Type operationType)
    {
        // Exclusive pushes collapse onto one key, so an upload and any other exclusive push on the
        // same item skip each other instead of running side by side.
        return typeof(IExclusiveItemPush).IsAssignableFrom(operationType) ? typeof(IExclusiveItemPush) : operationType;
    }

    private readonly Lock _gate = new();

    /// <summary>Primary index: (fileId, dedup class) → entry.</summary>
    private readonly Dictionary<(FileId, Type), DeduplicationEntry> _byFileId = [];
    /// <summary>
    /// Secondary index by remote node. An entry can sit under both maps at once, and Find checks
    /// the file id first.
    /// </summary>
    private readonly Dictionary<(RemoteNodeKey, Type), DeduplicationEntry> _byNodeKey = [];
    /// <summary>
    /// Dedup classes (see <see cref="DedupClassOf"/>) ever registered in the
    /// maps above. Lets the cross-class signals find every class that cares
    /// about an identity.
    /// </summary>
    private readonly HashSet<Type> _dedupTypes = [];

    /// <summary>
    /// Active journal ids; repeated changes for a journal coalesce into one run.
    /// </summary>
    private readonly Dictionary<Guid, DeduplicationEntry> _activeJournals = [];

    /// <summary>
    /// <see cref="FileId"/> → operation id that owns the content transfer for that file.
    /// </summary>
    private readonly Dictionary<FileId, Guid> _contentTransfers = [];

    /// <summary>
    /// Tries to claim an operation slot for sibling deduplication.
    /// </summary>
    /// <returns>
    /// <c>true</c> when this operation must run. <c>false</c> when the
    /// caller should be skipped.
    /// </returns>
    public bool TryRegister(ItemIdentity identity, Type dedupType)
    {
        using (_gate.EnterScope())
        {
            // The lookup covers both the file id and the node key, so a registration that knows
            // only one alias still finds an entry claimed under the other.
            var existing = Find(identity, dedupType);
            if (existing == null)
            {
                var entry = new DeduplicationEntry
                {
                    Identity = identity,
                };
                // The new entry is reachable only through the aliases it manages to claim. If both
                // are already taken by another entry, Find would have returned that entry first.
                ClaimFreeAliases(entry, dedupType);
                return true;
            }

            existing.ReconcileOnFinish = true;
            // The caller's identity is merged into the owner so that aliases learned only now (for
            // example a node key) can be claimed for it on the next line.
            existing.Identity = ItemIdentity.Merge(identity, existing.Identity);
            ClaimFreeAliases(existing, dedupType);
            logger.LogDebug(
                "[DEDUP] Skipping {OperationType} for `{Identity}`, marked for reconciliation on finish",
                dedupType.Name, identity);
            return false;
        }
    }

    public bool TryRegisterJournal(Guid journalId)
    {
        using (_gate.EnterScope())
        {
            if (_activeJournals.TryAdd(journalId, new DeduplicationEntry()))
            {
                return true;
            }

            // A second change for a journal that is already running is not queued. It only flags
            // the running entry, and UnregisterJournal reports the flag.
            _activeJournals[journalId].ReconcileOnFinish = true;
        }

        logger.LogDebug("[JOURNAL-DEDUP] Coalescing journal change for `{JournalId}`", journalId);
        return false;
    }

    public bool UnregisterJournal(Guid journalId)
    {
        using (_gate.EnterScope())
        {
            if (_activeJournals.Remove(journalId, out var entry))
            {
                // When this returns true, changes arrived while the journal ran and the caller
                // should run it again once.
                return entry.ReconcileOnFinish;
            }
        }

        return false;
    }

    /// <summary>
    /// Releases the keys the entry still owns. Returns <c>true</c> when
    /// registrations merged into it during the run and the triggering
    /// reconciliation should be re-fired (caller checks
    /// <see cref="DeduplicationEntry.ReconcileOnFinish"/> through this result).
    /// A <see cref="OperationOutcome.RetryLater"/> outcome never re-fires.
    /// </summary>
    /// <returns><c>true</c> if reconcile fire should occur.</returns>
    public bool Unregister(ItemIdentity identity, Type dedupType, OperationOutcome outcome)
    {
        using var _ = _gate.EnterScope();

        // Find must resolve to the same entry that TryRegister created. If a file id alias was
        // claimed by another entry meanwhile, this can return that other entry instead.
        var entry = Find(identity, dedupType);
        if (entry is null)
        {
            return false;
        }

        foreach (var fileId in entry.ClaimedFileIds)
        {
            // An alias is removed only while this entry still owns it, so keys that were never won
            // from another entry are left alone.
            if (_byFileId.TryGetValue((fileId, dedupType), out var owner) && ReferenceEquals(owner, entry))
            {
                _byFileId.Remove((fileId, dedupType));
            }
        }

        foreach (var nodeKey in entry.ClaimedNodeKeys)
        {
            if (_byNodeKey.TryGetValue((nodeKey, dedupType), out var owner) && ReferenceEquals(owner, entry))
            {
                _byNodeKey.Remove((nodeKey, dedupType));
            }
        }

        // RetryLater suppresses the re-fire because the operation will run again anyway; the
        // merged changes are picked up on that retry.
        return outcome != OperationOutcome.RetryLater && entry.ReconcileOnFinish;
    }

    /// <summary>
    /// Claims <paramref name="fileId"/> for the operation owning
    /// <paramref name="ownIdentity"/>.
    /// </summary>
    /// <param name="ownIdentity">Identity of the claiming operation.</param>
    /// <param name="fileId">Concrete file id to claim.</param>
    /// <returns>
    /// <c>true</c> if the caller owns the slot — its own registration's
    /// file id, or a first-seen one. <c>false</c> if a different
    /// identity already claims <paramref name="fileId"/>; the caller must
    /// abort before its side effects.
    /// </returns>
    public bool TryClaimFileId(ItemIdentity ownIdentity, FileId fileId, Type dedupType)
    {
        using (_gate.EnterScope())
        {
            var own = Find(ownIdentity, dedupType);
            if (_byFileId.TryGetValue((fileId, dedupType), out var existing))
            {
                // If own is null, this matches only when no entry exists, which cannot happen
                // inside this branch. An unregistered caller therefore always loses to an existing
                // claim.
                if (ReferenceEquals(existing, own))
                {
                    return true;
                }

                // The losing caller aborts, and the owner is flagged so the work it gave up is
                // reconciled after the owner finishes.
                existing.ReconcileOnFinish = true;
                logger.LogDebug(
                    "[DEDUP] `{FileId}` is owned by an in-flight {OperationType}; caller aborts, owner re-reconciles on finish",
                    fileId, dedupType.Name);
                return false;
            }

            // An unregistered caller gets true but takes no claim, so a later caller is not
            // blocked by it.
            if (own is not null)
            {
                own.Identity = ItemIdentity.Merge(ItemIdentity.FromFileId(fileId), own.Identity);
                _dedupTypes.Add(dedupType);
                _byFileId[(fileId, dedupType)] = own;
                own.RecordClaim(fileId);
            }

            return true;
        }
    }

    /// <summary>
    /// Claims <paramref name="nodeKey"/> for the operation owning
    /// <paramref name="ownIdentity"/> so later events keyed by that
    /// remote node merge into it.
    /// </summary>
    public void ClaimNodeKey(ItemIdentity ownIdentity, RemoteNodeKey nodeKey, Type dedupType)
    {
        using (_gate.EnterScope())
        {
            var own = Find(ownIdentity, dedupType);
            if (_byNodeKey.TryGetValue((nodeKey, dedupType), out var existing))
            {
                // Claiming our own key again does nothing. Another entry's key is not taken over;
                // that owner is flagged to reconcile again instead.
                if (!ReferenceEquals(existing, own))
                {
                    existing.ReconcileOnFinish = true;
                }

                return;
            }

            if (own is null)
            {
                // No owning registration — nothing to anchor the claim to.
                return;
            }

            own.Identity = ItemIdentity.Merge(ItemIdentity.FromNodeKey(nodeKey), own.Identity);
            _dedupTypes.Add(dedupType);
            _byNodeKey[(nodeKey, dedupType)] = own;
            own.RecordClaim(nodeKey);
        }
    }

    /// <summary>
    /// Marks any in-flight operation that claims <paramref name="fileId"/>
    /// for re-reconciliation on finish. Needs no registration of its own.
    /// </summary>
    /// <returns><c>true</c> when an in-flight claim was found.</returns>
    public bool TrySuppressRedundantReconcile(FileId fileId)
    {
        using (_gate.EnterScope())
        {
            bool signaled = false;
            // Only classes that have ever registered are scanned, so every holder of this file id
            // is flagged, whatever its class.
            foreach (var type in _dedupTypes)
            {
                if (!_byFileId.TryGetValue((fileId, type), out var id))
                {
                    continue;
                }

                id.ReconcileOnFinish = true;
                signaled = true;
            }

            return signaled;
        }
    }

    /// <summary>
    /// Like <see cref="TrySuppressRedundantReconcile"/>, but excludes the
    /// caller's own <paramref name="ownDedupType"/> registration, so the
    /// caller can defer to an in-flight operation of another class on the
    /// same item.
    /// </summary>
    /// <returns><c>true</c> when an in-flight non-owner claim was found.</returns>
    public bool TryDeferToItemHolder(FileId fileId, Type ownDedupType)
    {
        using (_gate.EnterScope())
        {
            bool signaled = false;

            foreach (var type in _dedupTypes)
            {
                // The caller's own class is skipped, so this finds only holders of other classes.
                if (type == ownDedupType)
                {
                    continue;
                }

                if (!_byFileId.TryGetValue((fileId, type), out var id))
                {
                    continue;
                }

                id.ReconcileOnFinish = true;
                signaled = true;
            }

            return signaled;
        }
    }

    /// <summary>
    /// Like <see cref="TrySuppressRedundantReconcile"/>, but keyed by remote
    /// node. Marks any in-flight operation claiming <paramref name="nodeKey"/>
    /// for re-reconciliation on finish.
    /// </summary>
    public bool TryDeferToNodeHolder(RemoteNodeKey nodeKey)
    {
        using (_gate.EnterScope())
        {
            bool signaled = false;
            foreach (var type in _dedupTypes)
            {
                if (!_byNodeKey.TryGetValue((nodeKey, type), out var id))
                {
                    continue;
                }

                id.ReconcileOnFinish = true;
                signaled = true;
            }

            return signaled;
        }
    }

    public bool TryClaimContentTransfer(FileId fileId, Guid operationId)
    {
        using (_gate.EnterScope())
        {
            if (_contentTransfers.TryGetValue(fileId, out var owner))
            {
                // A second claim by the same operation succeeds, so retries within one operation
                // can claim again without releasing first.
                return owner == operationId;
            }

            _contentTransfers[fileId] = operationId;
            logger.LogTrace("[TRANSFER] `{FileId}` claimed by {OperationId}", fileId, operationId);
            return true;
        }
    }

    public void ReleaseContentTransfer(FileId fileId, Guid operationId)
    {
        using (_gate.EnterScope())
        {
            // Only the owning operation can release the claim. A stale release from another
            // operation leaves the current owner in place.
            if (_contentTransfers.TryGetValue(fileId, out var owner) && owner == operationId)
            {
                _contentTransfers.Remove(fileId);
            }
        }
    }

    public void Clear()
    {
        using var _ = _gate.EnterScope();
        // _dedupTypes is not cleared. It only widens the scans, and keys for types with no entries
        // just miss.
        _byFileId.Clear();
        _byNodeKey.Clear();
        _contentTransfers.Clear();
        _activeJournals.Clear();
    }

    private DeduplicationEntry? Find(ItemIdentity identity, Type dedupType)
    {
        // File id is checked before node key. When the two aliases map to different entries, the
        // file id entry wins.
        if (identity.FileId is { } fileId &&
            _byFileId.TryGetValue((fileId, dedupType), out var byFile))
        {
            return byFile;
        }

        if (identity.NodeKey is { } nodeKey &&
            _byNodeKey.TryGetValue((nodeKey, dedupType), out var byNode))
        {
            return byNode;
        }

        return null;
    }

    private void ClaimFreeAliases(DeduplicationEntry entry, Type dedupType)
    {
        _dedupTypes.Add(dedupType);

        // TryAdd leaves an existing owner in place. Only aliases that were actually added are
        // recorded, so Unregister later releases exactly these.
        if (entry.Identity.FileId is { } fileId &&
            _byFileId.TryAdd((fileId, dedupType), entry))
        {
            entry.RecordClaim(fileId);
        }

        if (entry.Identity.NodeKey is { } nodeKey &&
            _byNodeKey.TryAdd((nodeKey, dedupType), entry))
        {
            entry.RecordClaim(nodeKey);
        }
    }
}

/// <summary>
/// Holds the state of one in-flight registration. It is mutated only under OperationDeduplicator's
/// gate.
/// </summary>
internal sealed class DeduplicationEntry
{
    private List<FileId>? _claimedFileIds;
    private List<RemoteNodeKey>? _claimedNodeKeys;

    public bool ReconcileOnFinish;
    public ItemIdentity Identity;

    public void RecordClaim(FileId fileId)
    {
        // Allocated lazily with capacity 1, because most entries claim a single alias.
        _claimedFileIds ??= new List<FileId>(1);
        _claimedFileIds.Add(fileId);
    }

    public void RecordClaim(RemoteNodeKey nodeKey)
    {
        _claimedNodeKeys ??= new List<RemoteNodeKey>(1);
        _claimedNodeKeys.Add(nodeKey);
    }

    public IReadOnlyList<FileId> ClaimedFileIds => _claimedFileIds ?? [];

    public IReadOnlyList<RemoteNodeKey> ClaimedNodeKeys => _claimedNodeKeys ?? [];
}
