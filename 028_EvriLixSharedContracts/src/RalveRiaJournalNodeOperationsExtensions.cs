using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public static class RalveRiaJournalNodeOperationsExtensions
{
    /// <summary>
    /// Traces the node that a placeholder identity names to its current state in its journal.
    /// </summary>
    public static RalveRiaOperation<TracedNode> TraceNode(
        this IRalveRiaJournalNodeOperations operations,
        FileIdentityV4 identity,
        CancellationToken cancellationToken = default)
    {
        return operations.TraceNodeRaw(identity.JournalId, identity.NodeId, cancellationToken);
    }
}
