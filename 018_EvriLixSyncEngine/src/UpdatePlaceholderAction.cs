/*
 * Immutable inline action with FileId, Node and Usn; Dehydrate defaults to false and MarkInSync to
 * true.
 */
namespace EvriLix.SyncEngine;

using System;
using EvriLix.Shared.Data;

internal sealed record UpdatePlaceholderAction(FileId FileId, Node Node, Usn Usn, Boolean Dehydrate = false, Boolean MarkInSync = true) : InlineAction;
