/*
 * Defines immutable record types deriving from InlineAction, each carrying the file identifier or
 * node it targets plus any extra values it needs; being records, two instances with equal fields
 * compare equal.
 */
using System;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.Helpers;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

internal sealed record ConvertToExcludedPlaceholderAction(FileId FileId) : InlineAction;

internal sealed record ClearExcludedPinStateAction(FileId FileId) : InlineAction;

internal sealed record SetPinStateAction(FileId FileId, FilePinState PinState) : InlineAction;

internal sealed record SetLocalAccessAction(FileId FileId, bool IsDirectory, LocalAccess Wanted) : InlineAction;

/// <summary>
/// Unlike the other actions, this one holds a whole Node rather than a FileId.
/// </summary>
internal sealed record UnmarkNodeAction(Node Node) : InlineAction;

internal sealed record RevertPlaceholderAction(FileId FileId) : InlineAction;
