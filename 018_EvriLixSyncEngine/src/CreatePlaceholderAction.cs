/*
 * Immutable inline action holding a node and its parent path; PopulateChildren defaults to false
 * and LocalFileName may be null.
 */
namespace EvriLix.SyncEngine;

using System;
using EvriLix.Shared.Data;

internal sealed record CreatePlaceholderAction(Node Node, LocalPath ParentPath, bool PopulateChildren = false, String? LocalFileName = null) : InlineAction;
