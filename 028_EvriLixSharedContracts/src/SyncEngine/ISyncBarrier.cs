namespace EvriLix.Shared.Contracts.SyncEngine;

/// <summary>
/// A deterministic barrier at specific call sites within SyncProvider.
/// Arm a point before triggering an operation; when the call site is reached
/// the barrier fires and the orchestrator can inject file modifications
/// or other actions before execution resumes.
/// </summary>
public interface ISyncBarrier
{
    /// <summary>
    /// Arms a barrier at the given <paramref name="point"/> and returns a
    /// TaskCompletionSource the caller awaits.  The barrier fires when the
    /// first thread reaches the point.  The barrier is one-shot: once fired
    /// it is automatically disarmed.
    /// </summary>
    TaskCompletionSource Arm(SyncBarrierPoint point);

    /// <summary>
    /// Called inline at each barrier point in production code.
    /// If the point is armed, signals the orchestrator and waits until
    /// released, then disarms and returns.  If not armed, returns immediately.
    /// </summary>
    Task CheckAsync(SyncBarrierPoint point, CancellationToken ct = default);

    /// <summary>
    /// Waits until a barrier at the given <paramref name="point"/> has been reached,
    /// without releasing it. Used to confirm a point was hit even when only some
    /// threads (scheduler-driven) are expected to reach it. The barrier remains
    /// armed afterwards; the caller is responsible for releasing it if needed.
    /// </summary>
    Task WaitForReachedAsync(SyncBarrierPoint point, CancellationToken ct = default);
}

/// <summary>
/// Named points within SyncProvider where the barrier can intercept.
/// Each corresponds to a specific line in SyncProvider's source code.
/// </summary>
public enum SyncBarrierPoint
{
    /// <summary>After FetchData callback receives file content, before CfCreatePlaceholders.</summary>
    BeforePlaceholderCreate,

    /// <summary>After CreateAndUploadFileNode uploads, before CfUpdatePlaceholder.</summary>
    BeforePlaceholderUpdate,

    /// <summary>After CfUpdatePlaceholder strips metadata, before RenameForConflictAsync rename.</summary>
    BetweenStripAndConflictRename,

    /// <summary>After context uploads content in AddNode/UpdateNode, before CfUpdatePlaceholder finalizes.</summary>
    AfterUploadBeforePlaceholderUpdate,

    /// <summary>After UpdateNode completes, before LogUpdateSuccess and placeholder finalization.</summary>
    AfterUpdateBeforePlaceholderUpdate,

    /// <summary>Inside the dedup callback, after the mutex timeout expires, before UnregisterStreamContentHash.</summary>
    BeforeDedupUnregister,

    /// <summary>Inside ProcessItemJournalEvent, after concurrency limiter semaphore
    /// acquired, before converting CfChangeJournalEntry items to NodeChangeRecords.
    /// Set maxConcurrency=1 to serialize batch processing across community journals.</summary>
    BeforeJournalBatchProcessing,

    // --- Arise Branch operation boundaries (between remote success and placeholder finalization) ---

    /// <summary>Before ralveRia.AddNode() for a new file or directory. Fires inside
    /// CoreRemoteSync after upload completes, before resolver listing (V4.0) /
    /// bridge local-online listing (V4.2.4) / ralveRia AddNode.</summary>
    BeforeRalveRiaAddNode,

    /// <summary>After ralveRia.AddNode() for a new file or directory, before MarkItem.</summary>
    AfterRalveRiaAddNode,

    /// <summary>Before ralveRia.UpdateNode() for a modified file. Fires inside
    /// CoreRemoteSync after upload completes, before resolver assertion catching
    /// (V4.0) / TOCTOU lookup (V4.2.4) / ralveRia UpdateNode.</summary>
    BeforeRalveRiaUpdateNode,

    /// <summary>After ralveRia.UpdateNode() for a modified file, before MarkItem.</summary>
    AfterRalveRiaUpdateNode,

    /// <summary>Before CfConvertToPlaceholder succeeds — after all ralveRia operations, before finalization block.</summary>
    BeforeConvertToPlaceholder,

    // --- Arise Branch placeholder boundaries (around CfUpdatePlaceholder) ---

    /// <summary>After CfUpdatePlaceholder succeeds in finalization (after NormalizeLocalTag, before MarkItem + convert-to-placeholder).</summary>
    AfterPlaceholderUpdate,

    /// <summary>Between HasCloudTag probe and the placeholder mutation (WriteFile explicit path / ConvertToPlaceholder default path). Mirrors CloudMirror's DEBUG injection labelled "between probe and mutation" so determinism stress tests can exercise the shell-extension → upload race described by ADR v6.</summary>
    BetweenHasCloudTagAndPlaceholderMutation,

    /// <summary>Between the cancel flag being set and the <c>_deleteCoalescer.FlushNow()</c> call within <c>RequestDeletionReprocessAsync</c>. Without this barrier the coalescer fires inside the synchronous portion of the CF callback dispatch and can win the race against <c>_pendingDeleteCancelFlags</c> being pre-seeded for scenarios 10/12 (sibling-alive move-out cross-scope + folder move-out). Production code passes through cleanly when no barrier is armed.</summary>
    BeforeDeleteCoalescerFlush,

    /// <summary>Fires inside <c>AddNodeJob.Invoke</c> (push MoveOutOfSyncRoot path) AFTER
    /// the new job has been enqueued on the operation queue but BEFORE the observe-probe /
    /// returning-stall steps that follow. Required for ME-scenarios where the orchestrator
    /// injects a competing FS op while the MOSR-driven AddNode is still in flight on its
    /// client thread.</summary>
    AfterMoveOutOfSyncRootEnqueue,

    /// <summary>Before ralveRia.DownloadContent() — inside ProvideFileDataAsync, after node found, before download starts.</summary>
    BeforeDownloadContent,

    // The points that the sync engine's reconcile operation checks around its inline actions.
    FilterDetachDeferral,
    ReconcileCreate,
    ReconcileUpdate,
    ReconcileConvert,
    // Where the delete coalescer hands its batch to the dispatcher.
    DispatcherDispatch,
    // The rename callback's name for the point after a move out of the sync root is enqueued as a delete.
    DeleteCoalescerEnqueued = AfterMoveOutOfSyncRootEnqueue,
    // The orchestrator's name for the point between an operation's completion and its unregistering.
    BeforeDeduplicatorUnregister = BeforeDedupUnregister,
}
