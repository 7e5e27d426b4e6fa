/*
 * Record that names a node to delete by its reference, id and path, and may carry a file id; its
 * string form shows only the node id.
 */
using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.SyncEngine.Core.Operations;
using EvriLix.SyncEngine.Core.RunState;

namespace EvriLix.SyncEngine.Operations.Remote;

internal record DeleteNodeInput : OperationInput
{
    public required NodeReference NodeReferenceToDelete { get; init; }

    public required Guid NodeId { get; init; }

    public required string Path { get; init; }

    public override FileId? FileId { get; init; }

    public override string ToString() => $"NodeId={NodeId}";
}
