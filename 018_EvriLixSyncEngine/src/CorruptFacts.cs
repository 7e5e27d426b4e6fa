using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

/// <summary>
/// Structural facts about a corrupt local entry, used to classify it.
/// </summary>
internal sealed record CorruptFacts
{
    /// <summary>
    /// The corrupt entry's file id.
    /// </summary>
    public required FileId FileId { get; init; }

    /// <summary>
    /// The corrupt entry's hydration state.
    /// </summary>
    public required bool IsDehydrated { get; init; }

    /// <summary>
    /// Resolves the children of the corrupt entry's parent directory as known to the database.
    /// </summary>
    public required Func<Task<IReadOnlyList<Node>?>> ResolveParentChildren { get; init; }
}
