/*
 * Immutable InlineAction record carrying a file identifier and the new path for it.
 */
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine.Core.Decision;

internal sealed record RenameLocalAction(FileId FileId, string NewPath) : InlineAction;
