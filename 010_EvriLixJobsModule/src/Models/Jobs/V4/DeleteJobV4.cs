/*
 * Delete job for the V4 model, identifying the target node by id and reference.
 */
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using System;
using System.Threading;

namespace EvriLix.JobsModule.Models.Jobs.V4;

internal class DeleteJobV4(CancellationToken ct) : JobV4(ct)
{
    public override JobType Type => JobType.Delete;
    public required Guid NodeId { get; init; }
    public required NodeReference NodeReference { get; init; }
}
