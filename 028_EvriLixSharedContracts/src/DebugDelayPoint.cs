using R3;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// Named points where IDebugDelayService can insert an artificial delay to widen race windows in
/// the sync pipeline.
/// </summary>
public enum DebugDelayPoint
{
    BeforeAddNode,
    BeforeUpdateNode,
    BeforeUploadData,
    BeforeUpdateData,
    AfterUploadBeforePlaceholderUpdate,
    AfterUpdateBeforePlaceholderUpdate,
    BeforeDownloadData,
    BeforeDeleteNode,
    BeforePlaceholderCreate,
    BeforePlaceholderUpdate,
    BeforeConvertToPlaceholder,
    AfterMarkNode,
    /// <summary>
    /// Sits between two steps that must otherwise run back to back.
    /// </summary>
    BetweenStripAndConflictRename,
    BeforeRemoteMigration,
    MigrationBeforeConvertItem,
    MigrationBeforeMarkNode,
    MigrationBeforeInSyncEvaluation,
    BeforeDirectoryScanItem,
    BeforeRemoteJournalNotification,
    BeforeDedupUnregister,
    BeforeJournalBatchProcessing,

    // The jobs' points under other versions' names: the same points, and three that only the jobs have.
    BeforeNodeAdd = BeforeAddNode,
    BeforeUpload = BeforeUpdateNode,
    DeleteRalveRiaDeleteOperation = BeforeDeleteNode,
    BeforePlaceholderUpload = AfterUploadBeforePlaceholderUpdate,
    AfterNodeAddInvoked = BeforeJournalBatchProcessing + 1,
    BeforeFetch,
    BeforeFinalize,
    BeforeCallbackDownload = BeforeDownloadData,

    // The journal watcher's point (FileJournalWatcher, root copy): after it reads a batch, before the batch is processed.
    JournalWatcher = BeforeJournalBatchProcessing,

    // The orchestrator's point between an operation's completion and its unregistering.
    AfterOperationCompleted = BeforeDedupUnregister,

    // The migration's points under the names that the root MigrationService and PlaceholderConverter use.
    MigrationBeforeRemoteMigration = BeforeRemoteMigration,
    DuringPlaceholderLookup = MigrationBeforeConvertItem,
    AfterUpdatePlaceholder = MigrationBeforeMarkNode
}
