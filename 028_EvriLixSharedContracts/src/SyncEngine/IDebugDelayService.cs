using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using R3;

namespace EvriLix.Shared.Contracts.SyncEngine;

/// <summary>
/// Test hook that injects configurable pauses at named sync points; each point with no configured
/// delay costs nothing.
/// </summary>
public interface IDebugDelayService
{
    /// <summary>
    /// Passively delays the execution if a delay is configured for <paramref name="point"/>.
    /// No-op when no delay is configured.
    /// </summary>
    Task DelayAsync(DebugDelayPoint point, CancellationToken ct = default);

    /// <summary>
    /// Synchronously blocks for the configured delay at <paramref name="point"/>.
    /// Used by call sites that cannot await.
    /// No-op when no delay is configured.
    /// </summary>
    void Delay(DebugDelayPoint point, CancellationToken ct = default);

    /// <summary>Gets the configured delay for a point, or zero if none.</summary>
    TimeSpan GetDelay(DebugDelayPoint point);

    /// <summary>Dynamically adds or updates a delay at runtime.</summary>
    void SetDelay(DebugDelayPoint point, TimeSpan duration);

    /// <summary>Removes all dynamically added delays.</summary>
    void ClearAll();

    /// <summary>Observable of delay events for debug UI.</summary>
    Observable<DebugDelayEvent> DelayEvents { get; }
}

/// <summary>
/// Named places in the sync flow where a debug delay can be configured; each value maps to one
/// delay setting.
/// </summary>
public enum DebugDelayPoint
{
    BeforeAddNode,
    BeforeUpdateNode,
    BeforeUploadData,
    AfterUploadBeforePlaceholderUpdate,
    AfterUpdateBeforePlaceholderUpdate,
    BeforeDownloadData,
    BeforeDeleteNode,
    BeforePlaceholderCreate,
    BeforePlaceholderUpdate,
    BeforeConvertToPlaceholder,
    AfterMarkNode,
    BetweenStripAndConflictRename,
    BeforeRemoteMigration,
    MigrationBeforeConvertItem,
    MigrationBeforeMarkNode,
    MigrationBeforeInSyncEvaluation,
    BeforeDirectoryScanItem,
    BeforeRemoteJournalNotification,
    BeforeDedupUnregister,
    BeforeJournalBatchProcessing,

    // The points that the sync engine's reconcile operation delays at around its inline actions.
    ReconcilePostIdentityStrip,
    ReconcileCreatePlaceholder,
    ReconcileCreateComplete,
    ReconcileUpdatePlaceholder,
    ReconcileConvertToPlaceholder,
    // Before a journal change notification is processed.
    BeforeProcessChange,
}
