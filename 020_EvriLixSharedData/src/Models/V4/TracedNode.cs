using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data.Models.V4;

public record TracedNode(Node Node, TraceResolution Resolution)
{
    /// <summary>
    /// Only these four resolutions count as alive, and the attribute tells the compiler Node is
    /// not null whenever this is true.
    /// </summary>
    [MemberNotNullWhen(true, nameof(Node))]
    public bool IsAlive => Resolution
        is TraceResolution.InPlace
        or TraceResolution.Restored
        or TraceResolution.Moved
        or TraceResolution.SoftDeleted;
}
