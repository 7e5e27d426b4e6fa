using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data;

/// <summary>
/// Pairs a traced node with how its identity was resolved.
/// </summary>
public record TracedNode(Node Node, TraceResolution Resolution)
{
    /// <summary>
    /// Any of these four resolutions counts as alive and tells the compiler Node is non-null; other
    /// resolutions make no such promise.
    /// </summary>
    [MemberNotNullWhen(true, nameof(Node))]
    public bool IsAlive =>
        Resolution == TraceResolution.InPlace
        || Resolution == TraceResolution.Restored
        || Resolution == TraceResolution.Moved
        || Resolution == TraceResolution.SoftDeleted;
}
