using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

/// <summary>
/// Tracks files whose last Reconcile attempt said "try again after backoff".
/// One <see cref="RetryEntry"/> per scheduled retry; capped by <see cref="MaxEntries"/> so
/// a storm of failures can't OOM us.
///
/// Composition: not subtyped. The engine owns one <see cref="RetryQueue"/> and asks it
/// to enqueue/fire retries.
/// </summary>
internal sealed class RetryQueue
{
    internal static readonly TimeSpan DefaultBaseInterval = TimeSpan.FromSeconds(2);
    internal const int MaxRetries = 10;
    internal const int MaxEntries = 10000;

    private enum EnqueueVerdict { Scheduled, Coalesced, AtCapacity, Exhausted }

    private const double Multiplier = 2.0;
    private const double MaxJitterFraction = 0.25;

    private static readonly TimeSpan MaxInterval = TimeSpan.FromMinutes(5);

    private readonly TimeSpan _baseInterval;
    private readonly TimeProvider _timeProvider;
    private readonly IExceptionHandler<RetryQueue> _exceptionHandler;
    private readonly ILogger<RetryQueue> _logger;
    private readonly Lock _gate = new();
    private readonly HashSet<RetryEntry> _entries = [];
    private readonly Dictionary<FileId, RetryEntry> _byFileId = [];
    private readonly Dictionary<RemoteNodeKey, RetryEntry> _byNodeKey = [];
    private readonly Random _jitterRandom = new();

    public RetryQueue(
        TimeProvider timeProvider,
        IExceptionHandler<RetryQueue> exceptionHandler,
        ILogger<RetryQueue> logger,
        TimeSpan baseInterval = default)
    {
        // A zero base interval is taken as "not given" and replaced with the default, so a queue
        // with zero base delay cannot be built.
        _baseInterval = baseInterval == default ? DefaultBaseInterval : baseInterval;
        _timeProvider = timeProvider;
        _exceptionHandler = exceptionHandler;
        _logger = logger;
    }

    public int Count
    {
        get
        {
            using (_gate.EnterScope())
                return _entries.Count;
        }
    }

    /// <summary>
    /// True when some queued entry is dispatch-imminent — fired but not yet dispatched,
    /// or waiting out a delay that will elapse within <paramref name="threshold"/>.
    /// </summary>
    public bool HasImminentRetries(TimeSpan threshold)
    {
        using (_gate.EnterScope())
        {
            foreach (RetryEntry entry in _entries)
            {
                if (entry.IsImminent(_timeProvider, threshold))
                    return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Enqueues a delayed retry for <paramref name="fileId"/>. Increments the
    /// retry counter; gives up if the cap is exceeded.
    /// </summary>
    /// <returns>
    /// <c>true</c> when a retry was scheduled or coalesced into one already pending.
    /// <c>false</c> when the item has exhausted the attempt budget or the queue is at
    /// capacity, and the item should be escalated.
    /// </returns>
    /// <param name="queuedBy">
    /// Type of the operation that asked us to retry — recorded on the entry so that
    /// operation can heal it via <see cref="MarkHealedBy"/>. Pass
    /// <see langword="null"/> when no specific operation owns the retry.
    /// </param>
    public bool Enqueue(
        FileId fileId,
        IOperationRequestor requestor,
        TimeSpan? minDelay = null,
        int? maxAttempts = null,
        Type? queuedBy = null) => Enqueue(ItemIdentity.FromFileId(fileId), requestor, minDelay, maxAttempts, queuedBy);

    /// <summary>Identity-keyed Enqueue.</summary>
    /// <param name="carriedDeleteOrigin">
    /// Carried onto the entry so the backoff re-dispatch drives the delete evaluation
    /// off the node instead of the generic reconcile. A pending entry that already
    /// carries one keeps it.
    /// </param>
    public bool Enqueue(
        ItemIdentity target,
        IOperationRequestor requestor,
        TimeSpan? minDelay = null,
        int? maxAttempts = null,
        Type? queuedBy = null,
        DeleteOrigin? carriedDeleteOrigin = null)
    {
        // Decision (under the lock): record the state mutation but defer the log write
        // to after the gate, so concurrent callers are not serialized on log I/O.
        int deferredRetryCount = 0;
        // Reported only for Exhausted; the other verdicts leave it at the default.
        int deferredCap = MaxRetries;
        TimeSpan deferredDelay = TimeSpan.Zero;
        EnqueueVerdict verdict;
        ItemIdentity deferredTarget;

        using (_gate.EnterScope())
        {
            RetryEntry? existing = Find(target);

            // A retry already PENDING for the target absorbs this one: re-aim the entry's
            // ids to the union and count nothing. A FIRED entry is not pending — its
            // dispatch has already seen the item — so it falls through to a new tenure.
            if (existing is { IsPending: true })
            {
                ItemIdentity merged = ItemIdentity.Merge(existing.Target, target);
                Reindex(existing, merged);
                existing.CarriedDeleteOrigin ??= carriedDeleteOrigin;
                verdict = EnqueueVerdict.Coalesced;
                deferredTarget = existing.Target;
                deferredRetryCount = existing.RetryCount;
            }
            // Capacity backstop: `existing` being present here means a FIRED entry under
            // the same target, and refusing it would orphan exactly that one. Any other
            // new target may not crowd in once the cap is reached.
            else if (existing is null && _entries.Count >= MaxEntries)
            {
                verdict = EnqueueVerdict.AtCapacity;
                deferredTarget = target;
            }
            else
            {
                // A prior FIRED entry's retry count carries forward into the new tenure,
                // and the new entry moves onto the accumulated identity.
                int retry = (existing?.RetryCount ?? 0) + 1;
                // Merge argument order differs from the coalesce branch above (new target first
                // here, existing target first there).
                ItemIdentity mergedTarget = existing is null ? target : ItemIdentity.Merge(target, existing.Target);

                if (existing is not null)
                    Remove(existing);

                deferredTarget = mergedTarget;

                deferredRetryCount = retry;
                // maxAttempts applies per call, so a later Enqueue with a different cap judges the
                // carried retry count against the new cap.
                deferredCap = maxAttempts ?? MaxRetries;

                if (retry > deferredCap)
                {
                    // The caller escalates.
                    verdict = EnqueueVerdict.Exhausted;
                }
                else
                {
                    // Worked example with a 2s base: retry 1 waits 2s, retry 3 waits 8s, retry 8
                    // waits 256s, and from retry 9 on the wait is capped at 300s; each then gets
                    // up to 25% jitter added.
                    TimeSpan delay = ComputeBackoff(retry);

                    // A caller-supplied floor overrides our own ladder when it asks for
                    // MORE — it never shortens the delay.
                    if (minDelay is { } floor && delay < floor)
                        delay = floor;

                    deferredDelay = delay;
                    verdict = EnqueueVerdict.Scheduled;
                    RetryEntry entry = new RetryEntry(mergedTarget, retry, queuedBy)
                    {
                        CarriedDeleteOrigin = carriedDeleteOrigin ?? existing?.CarriedDeleteOrigin,
                    };
                    Add(entry);
                    // The timer is armed while the gate is held; if it fires early, DispatchRetry
                    // blocks on the gate until the entry is fully added.
                    entry.ScheduleTimer(
                        _timeProvider,
                        delay,
                        () => OnRetryFired(entry, requestor));
                }
            }
        }

        // The decision is committed — logging runs outside the gate.
        switch (verdict)
        {
            case EnqueueVerdict.Coalesced:
                _logger.LogInformation(
                    "[RETRY] Concurrent retry already pending for `{Target}` at #{RetryCount} — coalescing",
                    deferredTarget,
                    deferredRetryCount);
                return true;

            case EnqueueVerdict.AtCapacity:
                _logger.LogWarning(
                    "[RETRY] Queue at capacity ({MaxEntries}); escalating `{Target}` instead of queueing",
                    MaxEntries,
                    deferredTarget);
                return false;

            case EnqueueVerdict.Exhausted:
                _logger.LogWarning(
                    "[RETRY] Attempt budget ({AttemptBudget}) exceeded for `{Target}`, escalating to Failed",
                    deferredCap,
                    deferredTarget);
                return false;

            default:
                _logger.LogInformation(
                    "[RETRY] Enqueuing retry #{RetryCount} for `{Target}` in {Delay:F1}s",
                    deferredRetryCount,
                    deferredTarget,
                    deferredDelay.TotalSeconds);
                return true;
        }
    }

    /// <summary>
    /// Re-fires a pending retry immediately instead of waiting out its backoff timer.
    /// Returns <c>true</c> when a pending entry for <paramref name="fileId"/> was found
    /// and its timer cancelled; the entry stays enqueued (retry count preserved), so a
    /// later failure still extends the backoff. Returns <c>false</c> when no retry is
    /// pending — the item is not waiting on a backoff.
    /// </summary>
    public bool TryNudge(FileId fileId) => TryNudge(ItemIdentity.FromFileId(fileId));

    public bool TryNudge(ItemIdentity? target)
    {
        // The Count check runs before the lock as a quick early exit; the lookup under the gate
        // decides the result.
        if (target is not { } node || _entries.Count == 0)
            return false;

        // The lookup matches either side of a queued target, so a node-keyed request
        // reaches an entry queued by its local file key — and vice versa.
        using (_gate.EnterScope())
        {
            RetryEntry? entry = Find(node);

            if (entry is null || !entry.IsPending)
                return false;

            // Just the scheduled timer — the queue entry (and its retry count)
            // stays, so a REAL failure after the dispatch still climbs the backoff ladder.
            entry.CancelTimer();
            _logger.LogDebug(
                "[RETRY] Nudged pending retry for `{Target}` (holding at retry #{RetryCount})",
                entry.Target,
                entry.RetryCount);
            return true;
        }
    }

    /// <summary>
    /// Clears the queued retry for <paramref name="target"/> when its entry was queued by
    /// <paramref name="operationType"/>, i.e. the operation that asked for the retry has
    /// since succeeded.
    /// </summary>
    public void MarkHealedBy(ItemIdentity? target, Type operationType)
    {
        // Skip the lock + identity search entirely when there is no target to key on
        // or nothing queued.
        if (target is null || _entries.Count == 0)
            return;

        RetryEntry? healed = null;

        using (_gate.EnterScope())
        {
            RetryEntry? entry = Find(target.Value);

            // Entries queued without an operation type are never cleared here; only MarkResolved
            // or Clear removes them.
            if (entry is not null && entry.QueuedBy is not null && entry.QueuedBy == operationType)
            {
                Remove(entry);
                healed = entry;
            }
        }

        if (healed is not null)
        {
            _logger.LogDebug(
                "[RETRY] Cleared retry #{RetryCount} for `{Target}` — {Operation} healed it",
                healed.RetryCount,
                healed.Target,
                operationType.Name);
        }
    }

    /// <summary>
    /// Clears any queued retry for <paramref name="fileId"/> once its item settles.
    /// </summary>
    public void MarkResolved(FileId fileId) => MarkResolved(ItemIdentity.FromFileId(fileId));

    public void MarkResolved(ItemIdentity? target)
    {
        if (target is null || _entries.Count == 0)
            return;

        // The lookup matches either side of a queued target — see TryNudge.
        RetryEntry? removed = null;

        using (_gate.EnterScope())
        {
            RetryEntry? entry = Find(target.Value);

            if (entry is not null)
            {
                Remove(entry);
                removed = entry;
            }
        }

        if (removed is not null)
        {
            _logger.LogDebug(
                "[RETRY] Cleared retry #{RetryCount} for `{Target}` — the item settled",
                removed.RetryCount,
                removed.Target);
        }
    }

    /// <summary>Cancels all timers and drops all entries. Test/diagnostic use.</summary>
    public void Clear()
    {
        using (_gate.EnterScope())
        {
            foreach (RetryEntry entry in _entries)
                entry.CancelTimer();

            _entries.Clear();
            _byFileId.Clear();
            _byNodeKey.Clear();
        }
    }

    /// <summary>
    /// Finds the queued entry for <paramref name="target"/>, looking it up first by its
    /// FileId and then by its node key. Called under the gate.
    /// </summary>
    private RetryEntry? Find(ItemIdentity target)
    {
        // The FileId index wins: if the two keys map to different entries, the FileId entry is
        // returned.
        if (target.FileId is { } fileId && _byFileId.TryGetValue(fileId, out RetryEntry? byFile))
            return byFile;
        if (target.NodeKey is { } nodeKey && _byNodeKey.TryGetValue(nodeKey, out RetryEntry? byNode))
            return byNode;
        return null;
    }

    private void Add(RetryEntry entry)
    {
        _entries.Add(entry);
        ClaimFreeAliases(entry);
    }

    private void Remove(RetryEntry entry)
    {
        // Under the gate — the timer can fire on the pool concurrently, and
        // DispatchRetry skips any entry no longer in the set.
        entry.CancelTimer();
        _entries.Remove(entry);

        // A key is dropped only if this entry owns it, so a key held by another entry survives.
        if (entry.Target.FileId is { } fileId && _byFileId.TryGetValue(fileId, out RetryEntry? byFile) && ReferenceEquals(byFile, entry))
            _byFileId.Remove(fileId);

        if (entry.Target.NodeKey is { } nodeKey && _byNodeKey.TryGetValue(nodeKey, out RetryEntry? byNode) && ReferenceEquals(byNode, entry))
            _byNodeKey.Remove(nodeKey);
    }

    /// <summary>
    /// Re-aims an entry at a merged target, claiming only the aliases no other entry
    /// holds. First claim stands: an entry already mapped under a handle keeps it until
    /// it settles.
    /// </summary>
    private void Reindex(RetryEntry entry, ItemIdentity mergedTarget)
    {
        entry.Target = mergedTarget;
        ClaimFreeAliases(entry);
    }

    private void ClaimFreeAliases(RetryEntry entry)
    {
        if (entry.Target.FileId is { } fileId)
            _byFileId.TryAdd(fileId, entry);

        if (entry.Target.NodeKey is { } nodeKey)
            _byNodeKey.TryAdd(nodeKey, entry);
    }

    /// <summary>
    /// Timer callback: dispatch a re-attempt for an entry whose delay has elapsed.
    /// </summary>
    private void OnRetryFired(RetryEntry entry, IOperationRequestor requestor)
    {
        try
        {
            DispatchRetry(entry, requestor);
        }
        catch (Exception ex)
        {
            // Runs on the retry timer's thread-pool callback: an unhandled
            // exception here would propagate to the pool and crash the host.
            _exceptionHandler.HandleAsError(ex, "Retry dispatch failed on the retry timer");
        }
    }

    private void DispatchRetry(RetryEntry entry, IOperationRequestor requestor)
    {
        ItemIdentity target;

        using (_gate.EnterScope())
        {
            // The timer may fire after Remove cancelled it; checking membership under the gate
            // stops a retry from being dispatched for an entry that was already settled.
            if (!_entries.Contains(entry))
                return; // resolved / healed / cleared before the timer fired

            entry.MarkFired(); // re-arm window closes; the dispatch itself runs unlocked
            target = entry.Target;
        }

        _logger.LogDebug(
            "[RETRY] Retry timer fired for `{Target}`, dispatching reconcile",
            target);

        try
        {
            // A carried delete origin re-dispatches the delete evaluation off the node.
            if (entry.CarriedDeleteOrigin is { } carriedOrigin && target.Node is { } carriedNode)
            {
                requestor.RequestSpecificOperation(new ReconcileFromRemoteInput
                {
                    Node = carriedNode,
                    Reason = "Retry of a delete evaluation",
                    CarriedDeleteOrigin = carriedOrigin,
                });
            }
            else if (target.FileId is { } fileId)
            {
                requestor.RequestSpecificOperation(new ReconcileFromLocalInput
                {
                    FileId = fileId,
                    Reason = "Retry",
                });
            }
            else
            {
                requestor.RequestSpecificOperation(new ReconcileFromRemoteInput
                {
                    Node = target.Node!, // no FileId → node shape (ItemIdentity)
                    Reason = "Retry",
                });
            }
        }
        finally
        {
            // In finally so the entry stops counting as imminent even when the request throws.
            entry.MarkDispatched();
        }
    }

    /// <summary>
    /// Compute next-retry-delay with exponential backoff + jitter: the base interval
    /// doubled per retry (2^(retry-1)), capped at <see cref="MaxInterval"/>, plus a
    /// uniform jitter of up to <see cref="MaxJitterFraction"/> of the interval.
    /// </summary>
    private TimeSpan ComputeBackoff(int retryCount)
    {
        TimeSpan unboundedInterval = _baseInterval * Math.Pow(Multiplier, retryCount - 1);
        TimeSpan interval = unboundedInterval > MaxInterval ? MaxInterval : unboundedInterval;

        // NextDouble is in [0, 1), so the jitter stays under a quarter of the capped interval; for
        // a 300s interval that means less than 75 extra seconds.
        double jitterSeconds = _jitterRandom.NextDouble() * MaxJitterFraction * interval.TotalSeconds;
        return interval + TimeSpan.FromSeconds(jitterSeconds);
    }
}
