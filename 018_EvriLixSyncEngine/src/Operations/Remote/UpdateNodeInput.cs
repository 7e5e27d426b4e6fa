/*
 * Record that carries a local entry's change to the node update step. It holds the path, file
 * system entry, destination, reference, node, recorded USN and move and rename flags, and prints
 * as its full path.
 */
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.SyncEngine.Core.Operations;

namespace EvriLix.SyncEngine.Operations.Remote;

internal record UpdateNodeInput : LocalOperationInput
{
    public required string FullPath { get; init; }

    public required FileSystemEntry FileSystemEntry { get; init; }

    public required NodeDestination NodeDestination { get; init; }

    public required NodeReference Reference { get; init; }

    public required Guid NodeId { get; init; }

    /// <summary>
    /// The node itself, which the update request hands on to the upload job.
    /// </summary>
    public required Node Node { get; init; }

    public required Usn Usn { get; init; }

    /// <summary>
    /// With IsRename, this flag decides whether an offline entry is only restamped or sent through
    /// the update processor.
    /// </summary>
    public required bool IsMove { get; init; }

    public required bool IsRename { get; init; }

    public override string ToString() => FullPath;
}
