/*
 * Models the outcomes of building a reconciliation snapshot as nested records, so callers can
 * pattern-match on which case occurred.
 */
using System;

using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

internal abstract record SnapshotResult
{
    internal sealed record Ready(ReconciliationSnapshot Snapshot) : SnapshotResult;

    internal sealed record RetryLater(string Reason) : SnapshotResult;

    internal sealed record Skip(string Reason) : SnapshotResult;

    /// <summary>
    /// Keeps the file's identifiers, path and hydration state together with the placeholder
    /// metadata exception.
    /// </summary>
    internal sealed record CorruptIdentity(
        FileId FileId,
        FileId ParentFileId,
        LocalPath Path,
        bool IsDehydrated,
        InvalidPlaceholderMetadataException Exception)
        : SnapshotResult;
}
