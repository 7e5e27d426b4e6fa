/*
 * Immutable inline action pairing a FileId with a Node and a LocalFileName, both of which may be
 * null.
 */
namespace EvriLix.SyncEngine;

using System;
using EvriLix.Shared.Data;

internal sealed record MarkNodeAction(Node? Node, FileId FileId, String? LocalFileName) : InlineAction;
