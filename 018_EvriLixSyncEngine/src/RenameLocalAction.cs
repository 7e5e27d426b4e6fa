/*
 * Immutable inline action pairing a FileId with the LocalPath it should take.
 */
namespace EvriLix.SyncEngine;

using EvriLix.Shared.Data;

internal sealed record RenameLocalAction(FileId FileId, LocalPath NewPath) : InlineAction;
