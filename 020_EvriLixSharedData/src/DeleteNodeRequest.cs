/*
 * Carries the path, id and reference of a node to delete. The protected copy constructor copies
 * all three, so with-expressions work without restating required members.
 */
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data;

public record DeleteNodeRequest
{
    public required string FullPath;
    public required Guid NodeId;
    public required NodeReference NodeReference;

    [SetsRequiredMembers]
    protected DeleteNodeRequest(DeleteNodeRequest original)
    {
        FullPath = original.FullPath;
        NodeId = original.NodeId;
        NodeReference = original.NodeReference;
    }

    public DeleteNodeRequest()
    {
    }
}
