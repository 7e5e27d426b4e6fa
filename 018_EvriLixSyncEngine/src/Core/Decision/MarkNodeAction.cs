/*
 * Immutable InlineAction record pairing a Node with a file identifier and local file name.
 */
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;

namespace EvriLix.SyncEngine.Core.Decision;

internal sealed record MarkNodeAction(Node Node, FileId FileId, string LocalFileName) : InlineAction;
