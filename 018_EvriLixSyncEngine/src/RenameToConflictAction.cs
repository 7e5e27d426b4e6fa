/*
 * Immutable inline action pairing a FileId with the LocalPath it had before.
 */
namespace EvriLix.SyncEngine;

using EvriLix.Shared.Data;

internal sealed record RenameToConflictAction(FileId FileId, LocalPath OriginalPath) : InlineAction;
