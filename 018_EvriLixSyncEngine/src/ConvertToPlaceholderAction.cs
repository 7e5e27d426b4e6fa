/*
 * Immutable inline action carrying a file id and a node; MarkInSync is true unless a caller passes
 * false.
 */
namespace EvriLix.SyncEngine;

using System;
using EvriLix.Shared.Data;

internal sealed record ConvertToPlaceholderAction(FileId FileId, Node Node, Boolean MarkInSync = true) : InlineAction;
