using System;
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data;

/// <summary>
/// Context passed alongside a value to reconcile: which event was last presumed,
/// when, and on which paths.
/// </summary>
public record ReconcilerHint
{
    /// <summary>
    /// Both paths are required strings, so when no rename is presumed a caller must still supply
    /// some OldPath value.
    /// </summary>
    public required FileWatcherEventType PresumedEvent { get; init; }

    public required DateTimeOffset Time { get; init; }

    public required string CurrentPath { get; init; }

    public required string OldPath { get; init; }
}
