using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Data;
using EvriLix.SyncEngine.Core.Operations;

namespace EvriLix.SyncEngine.Core.Dispatch;

/// <summary>
/// Gate that prevents two concurrent operations of the same type from touching the same file,
/// and coalesces redundant journal-level operations for the same journal.
/// </summary>
internal sealed class OperationDeduplicator
{
    /// <summary>
    /// Keyed by file and operation type, so different operation types on one file can run together.
    /// </summary>
    private readonly ConcurrentDictionary<(FileId FileId, Type OperationType), DeduplicationEntry> _active = [];
    private readonly ConcurrentDictionary<Guid, DeduplicationEntry> _activeJournals = [];
    private readonly ConcurrentDictionary<RemoteNodeKey, DeduplicationEntry> _activeNodes = [];
    private readonly ILogger<OperationDeduplicator> _logger;

    public OperationDeduplicator(ILogger<OperationDeduplicator> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Attempts to register an operation for the given file and type.
    /// Returns <c>true</c> if registered (caller should proceed),
    /// returns <c>false</c> if one is already active (caller should skip). 
    /// On <c>false</c>, the active entry is flagged so its <see cref="Unregister"/> call returns <c>true</c> — signalling the caller
    /// to re-enqueue the original intent on finish.
    /// </summary>
    public bool TryRegister(FileId fileId, Type dedupType)
    {
        var entry = new DeduplicationEntry();

        // The first caller wins; a later caller only flags the winner's entry so its intent is
        // replayed when the winner unregisters.
        while (true)
        {
            if (_active.TryAdd((fileId, dedupType), entry))
                return true;

            // Lookup can miss if the winner unregistered between the two calls; the add is then
            // retried.
            if (_active.TryGetValue((fileId, dedupType), out var existing))
            {
                existing.ReconcileOnFinish = true;
                break;
            }
        }

        _logger.LogDebug(
            "[DEDUP] Skipping {OperationType} for `{FileId}`, marked for reconciliation on finish",
            dedupType.Name, fileId);
        return false;
    }

    /// <summary>
    /// Attempts to register a journal-level operation for the given journal id, so the
    /// dedup key is per-journal instead of per-file.
    /// <para>
    /// Returns <c>true</c> when caller proceeds. Returns <c>false</c> when one is already
    /// active, flagging the active entry to return <c>true</c> from <see cref="UnregisterJournal"/>
    /// on finish.
    /// </para>
    /// </summary>
    public bool TryRegisterJournal(Guid journalId)
    {
        var entry = new DeduplicationEntry();

        while (true)
        {
            if (_activeJournals.TryAdd(journalId, entry))
                return true;

            if (_activeJournals.TryGetValue(journalId, out var existing))
            {
                existing.ReconcileOnFinish = true;
                break;
            }
        }

        _logger.LogDebug("[JOURNAL-DEDUP] Coalescing journal change for `{JournalId}`", journalId);
        return false;
    }

    /// <summary>
    /// Releases a journal-level dedup registration. Returns <c>true</c> when
    /// <c>ReconcileOnFinish</c> was set during execution, signalling the caller to re-enqueue
    /// the same journal-level dedup id.
    /// </summary>
    public bool UnregisterJournal(Guid journalId)
    {
        // Returns false when there was no registration, including after Clear.
        if (!_activeJournals.TryRemove(journalId, out var entry))
            return false;

        return entry.ReconcileOnFinish;
    }

    /// <summary>
    /// Like <see cref="TryRegisterJournal"/>, keyed by remote node: one remote reconciliation of a
    /// node at a time.
    /// </summary>
    public bool TryRegisterNode(RemoteNodeKey nodeKey)
    {
        while (true)
        {
            if (_activeNodes.TryAdd(nodeKey, new DeduplicationEntry()))
                return true;

            if (TryDeferToNodeHolder(nodeKey))
                return false;
        }
    }

    /// <summary>
    /// Releases a node registration; <c>true</c> when a request for the node was deferred to it.
    /// </summary>
    public bool UnregisterNode(RemoteNodeKey nodeKey) =>
        _activeNodes.TryRemove(nodeKey, out var entry) && entry.ReconcileOnFinish;

    /// <summary>
    /// Flags the registration holding the node for re-reconciliation on finish; <c>true</c> when
    /// one holds it.
    /// </summary>
    public bool TryDeferToNodeHolder(RemoteNodeKey nodeKey)
    {
        if (!_activeNodes.TryGetValue(nodeKey, out var entry))
            return false;

        entry.ReconcileOnFinish = true;
        return true;
    }

    /// <summary>
    /// Releases the dedup registration.
    /// Returns <c>true</c> when the caller should re-enqueue so the deferred intent is not lost.
    /// Returns <c>false</c> when the operation completed cleanly, OR <paramref name="outcome"/> is
    /// <c>RetryLater</c> — in which case the operation was already re-enqueued by the caller so re enqueuing
    /// the action here will create a double enqueue.
    /// </summary>
    public bool Unregister(FileId fileId, Type dedupType, OperationOutcome outcome)
    {
        if (!_active.TryRemove((fileId, dedupType), out var entry))
            return false;

        // A RetryLater operation has already been re-enqueued by its caller, so a pending flag is
        // dropped to avoid a double enqueue.
        if (outcome == OperationOutcome.RetryLater)
            return false;

        return entry.ReconcileOnFinish;
    }

    /// <summary>
    /// Returns whether an operation is currently active for the given file and type.
    /// </summary>
    public bool IsActive(FileId fileId, Type dedupType)
        => _active.ContainsKey((fileId, dedupType));

    /// <summary>
    /// Flags every active entry for the given file with <see cref="DeduplicationEntry.ReconcileOnFinish"/>.
    /// Returns <c>true</c> when at least one active entry was flagged.
    /// </summary>
    public bool TrySuppressRedundantReconcile(FileId fileId)
    {
        var suppressed = false;
        // Scans every entry, since the key holds the type as well as the file; all types
        // registered for the file are flagged.
        foreach (var ((activeFileId, _), entry) in _active)
        {
            if (activeFileId != fileId)
                continue;
            entry.ReconcileOnFinish = true;
            suppressed = true;
        }

        return suppressed;
    }

    /// <summary>
    /// Clears all active registrations.
    /// </summary>
    public void Clear()
    {   
        // Entries held by running operations are forgotten, so their later Unregister returns
        // false and any flagged intent is not replayed.
        _active.Clear();
        _activeJournals.Clear();
        _activeNodes.Clear();
    }
}

/// <summary>
/// Mutable tracking state for a single active deduplication registration.
/// </summary>
internal sealed class DeduplicationEntry
{
    /// <summary>
    /// Volatile because it is set by one thread and read by the thread that unregisters.
    /// </summary>
    public volatile bool ReconcileOnFinish;
}
