/*
 * Immutable inline action carrying only a FileId, with equality based on that value.
 */
namespace EvriLix.SyncEngine;

using EvriLix.Shared.Data;

internal sealed record SetExcludedPinStateAction(FileId FileId) : InlineAction;
