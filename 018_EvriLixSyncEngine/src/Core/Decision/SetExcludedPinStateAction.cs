/*
 * Immutable InlineAction record carrying only a file identifier, with value-based equality.
 */
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine.Core.Decision;

internal sealed record SetExcludedPinStateAction(FileId FileId) : InlineAction;
