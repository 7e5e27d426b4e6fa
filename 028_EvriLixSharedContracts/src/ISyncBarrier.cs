using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// Named points in sync operations where a barrier can pause execution, so interleavings can be
/// forced in a chosen order.
/// </summary>
public enum SyncBarrierPoint
{
    BeforePlaceholderCreate,
    BeforePlaceholderUpdate,
    BetweenStripAndConflictRename,
    AfterUploadBeforePlaceholderUpdate,
    AfterUpdateBeforePlaceholderUpdate,
    BeforeDedupUnregister,
    BeforeJournalBatchProcessing,
    BeforeRalveRiaAddNode,
    AfterRalveRiaAddNode,
    BeforeRalveRiaUpdateNode,
    AfterRalveRiaUpdateNode,
    AfterUpdatePrepare,
    BeforeConvertToPlaceholder,
    AfterPlaceholderUpdate,
    BetweenHasCloudTagAndPlaceholderMutation,
    BeforeDeleteBatchFlush,
    AfterMoveOutOfSyncRootEnqueue,
    BeforeDownloadContent,
    AfterDownloadChunk,
    BeforeDestinationCollisionProbe,
    BeforeRalveRiaForceRefresh,

    // The jobs' points under other versions' names: the same points, and three that only the jobs have.
    BeforePlaceholderUpload = AfterUploadBeforePlaceholderUpdate,
    AfterPlaceholderUpload = AfterPlaceholderUpdate,
    BeforeFinalizeJob = BeforeRalveRiaForceRefresh + 1,
    AfterClosePlaceholder,
    CombinedPreferParentMatch,
    BeforeMarkInSync,

    // The journal watcher's point (FileJournalWatcher, root copy): after it reads a batch, before the batch is processed.
    JournalWatcher = BeforeJournalBatchProcessing,
}

/// <summary>
/// Arm returns a TaskCompletionSource that the caller completes to release the point; CheckAsync is
/// called at the point itself, and WaitForReachedAsync lets the other side wait until execution
/// gets there.
/// </summary>
public interface ISyncBarrier
{
    TaskCompletionSource Arm(SyncBarrierPoint point);
    Task CheckAsync(SyncBarrierPoint point, CancellationToken ct = default);
    Task WaitForReachedAsync(SyncBarrierPoint point, CancellationToken ct = default);
}
