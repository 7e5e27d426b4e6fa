/*
 * Immutable inline action whose only data is the FileId it targets.
 */
namespace EvriLix.SyncEngine;

using EvriLix.Shared.Data;

internal sealed record DeleteLocalAction(FileId FileId) : InlineAction;
