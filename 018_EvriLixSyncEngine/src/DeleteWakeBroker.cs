/*
 * Parks delete-root inputs under a key made of a fact kind and a file id, then re-requests them
 * once that fact changes. Journal change batches, consent answers and large-delete settlements
 * each become a Fire for the matching key. Fire takes the whole list out of the map under a lock
 * and dispatches it afterwards, so each registration is re-dispatched at most once.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.SyncEngine;

// Holds delete roots that wait on a fact and re-dispatches them once that
// fact changes: a journal change to the file, an answered delete consent,
// or a settled large-delete guard.
internal sealed class DeleteWakeBroker : IDeleteWakeBroker, IDisposable {
    private readonly IOperationRequestor _requestor;
    private readonly ILogger<DeleteWakeBroker> _logger;
    /// <summary>
    /// Bundles the three stream subscriptions; disposing them ends all wake-ups.
    /// </summary>
    private readonly IDisposable _subscriptions;
    private readonly Lock _writeGate = new();
    /// <summary>
    /// One key can hold many inputs, and duplicates are kept, so an input registered twice is
    /// dispatched twice.
    /// </summary>
    private readonly Dictionary<DeleteWakeFactKey, List<EvaluateDeleteRootInput>> _held = [];

    public DeleteWakeBroker(
        IFileJournalWatcher journalWatcher,
        IDeleteConsentRegistry consent,
        ILargeDeleteGuard largeDeleteGuard,
        IOperationRequestor requestor,
        IExceptionHandler<DeleteWakeBroker> exceptionHandler,
        ILogger<DeleteWakeBroker> logger) {
        _requestor = requestor;
        _logger = logger;
        _subscriptions = new CompositeDisposable(
            journalWatcher.Changes
                .SubscribeHandled(OnJournalChanges, exceptionHandler),
            consent.Answered
                .SubscribeHandled(answer => Fire(DeleteWakeFactKey.ConsentAnswered(answer.Held.FileId)), exceptionHandler),
            largeDeleteGuard.Settled
                .SubscribeHandled(fileId => Fire(DeleteWakeFactKey.ScaleSettled(fileId)), exceptionHandler)
        );
    }

    public void Register(DeleteWakeFactKey factKey, EvaluateDeleteRootInput input) {
        using (_writeGate.EnterScope()) {
            if (!_held.TryGetValue(factKey, out var inputs)) {
                inputs = [];
                _held[factKey] = inputs;
            }

            inputs.Add(input);
        }

        _logger.LogDebug("Delete root for node {NodeId} held on {FactKey}", input.Node.NodeId, factKey);
    }

    private void OnJournalChanges(JournalChange[] changes) {
        // Returns early when nothing is held, skipping a key per change in large batches.
        if (_held.Count == 0) {
            return;
        }

        foreach (var change in changes) {
            // Changes to files with nothing held return inside Fire without effect. If a file
            // repeats in one batch, only its first Fire finds a list.
            Fire(DeleteWakeFactKey.UsnChanged(change.FileId));
        }
    }

    internal void Fire(DeleteWakeFactKey factKey) {
        List<EvaluateDeleteRootInput> inputs;
        using (_writeGate.EnterScope()) {
            // Removing under the lock hands the list to a single caller. A Register that arrives
            // later starts a new list and waits for the next change.
            if (!_held.Remove(factKey, out var held)) {
                return;
            }

            inputs = held;
        }

        _logger.LogInformation("{FactKey} changed; re-dispatching {Count} held delete root(s)", factKey, inputs.Count);
        // Dispatch runs after the lock is released, so the requests do not hold up Register or
        // other Fire calls.
        foreach (var input in inputs) {
            _requestor.RequestSpecificOperation(input);
        }
    }

    public void Dispose() {
        _subscriptions.Dispose();
    }
}

/// <summary>
/// What a held delete root waits on, keyed by file identity: each journal
/// change batch wakes the records of the files it changed.
/// </summary>
internal readonly record struct DeleteWakeFactKey {
    /// <summary>
    /// Private, so keys are built only through the three factories below.
    /// </summary>
    private DeleteWakeFactKey(DeleteWakeFact fact, FileId fileId) {
        Fact = fact;
        FileId = fileId;
    }

    /// <summary>What the hold is waiting on.</summary>
    public DeleteWakeFact Fact { get; }

    /// <summary>The file identity the hold is keyed by.</summary>
    public FileId FileId { get; }

    public static DeleteWakeFactKey UsnChanged(FileId fileId) {
        return new DeleteWakeFactKey(DeleteWakeFact.UsnChanged, fileId);
    }

    public static DeleteWakeFactKey ConsentAnswered(FileId fileId) {
        return new DeleteWakeFactKey(DeleteWakeFact.ConsentAnswered, fileId);
    }

    public static DeleteWakeFactKey ScaleSettled(FileId fileId) {
        return new DeleteWakeFactKey(DeleteWakeFact.ScaleSettled, fileId);
    }

    /// <summary>
    /// Gives the form used in the log messages, for example UsnChanged followed by the id in
    /// parentheses.
    /// </summary>
    public override string ToString() {
        return $"{Fact}({FileId})";
    }
}
