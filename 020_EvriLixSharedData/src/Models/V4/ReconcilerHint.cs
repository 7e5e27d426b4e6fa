/*
 * Bundles a file watcher event type with a timestamp and a current and old path, all required at
 * initialization.
 */
using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared.Data.Enums.V4;

namespace EvriLix.Shared.Data.Models.V4;

public record ReconcilerHint
{
    public required FileWatcherEventType PresumedEvent { get; init; }
    public required DateTimeOffset Time { get; init; }
    public required string CurrentPath { get; init; }
    public required string OldPath { get; init; }
}
