using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine.Core.Decision;

/// <summary>
/// Represents the outcome of a reconciliation snapshot acquisition with retry logic.
/// </summary>
internal abstract record SnapshotResult
{
    /// <summary>
    /// Holds the snapshot the engine can reconcile against.
    /// </summary>
    internal sealed record Ready(ReconciliationSnapshot Snapshot) : SnapshotResult;

    /// <summary>
    /// The snapshot could not be taken now; Reason explains why another attempt is expected.
    /// </summary>
    internal sealed record RetryLater(string Reason) : SnapshotResult;

    /// <summary>
    /// No snapshot will be taken for this case; Reason records why.
    /// </summary>
    internal sealed record Skip(string Reason) : SnapshotResult;

    /// <summary>
    /// Placeholder metadata could not be read, so the file's identity is unknown; carries the path,
    /// hydration state and exception.
    /// </summary>
    internal sealed record CorruptIdentity(FileId FileId, string Path, bool IsDehydrated, InvalidPlaceholderMetadataException Exception) : SnapshotResult;
}
