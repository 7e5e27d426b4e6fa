/*
 * Describes an update job as data: the file id, node and destination, size and hash, and whether
 * the content changed or the node was moved or renamed to TargetPath. Type is fixed to Update,
 * UpdatedNode is the only member settable after construction, and the cancellation token is handed
 * to JobV4.
 */
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;
using System;
using System.Threading;

namespace EvriLix.JobsModule;

/// <summary>
/// This job stores information that is required when uploading a updated file to the API.
/// </summary>
internal class UpdateJobV4(CancellationToken ct) : JobV4(ct)
{
    public override JobType Type => JobType.Update;

    public required FileId FileId { get; init; }

    public required Boolean IsFile { get; init; }
    public required Boolean IsContentChanged { get; init; }
    public required Int64 Size { get; init; }
    public required NodeDestination NodeDestination { get; init; }
    public required Node Node { get; init; }
    public Node UpdatedNode { get; set; }
    public required Byte[] Hash { get; init; }

    public required Boolean IsMove { get; init; }
    public required Boolean IsRename { get; init; }
    public required String TargetPath { get; init; }
    public NodeReference? MountedRoot { get; init; }
}
