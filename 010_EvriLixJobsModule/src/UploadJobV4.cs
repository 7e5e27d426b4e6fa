/*
 * Describes an add job as data: the file id, whether it is a file, its size and destination, with
 * Type fixed to Add. CreatedNode stays settable after construction, unlike the required init-only
 * properties.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using System;
using System.Security.Cryptography;
using System.Threading;

namespace EvriLix.JobsModule;

/// <summary>
/// This job represents a native file operation for upload.
/// </summary>
internal class UploadJobV4(CancellationToken ct) : JobV4(ct)
{
    public override JobType Type => JobType.Add;

    public required FileId FileId { get; init; }

    public required Boolean IsFile { get; init; }

    public required Int64 Size { get; init; }
    public required NodeDestination NodeDestination { get; init; }
    public Node CreatedNode { get; set; }
}
