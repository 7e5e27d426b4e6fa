/*
 * A V4 delete job naming its target by node id and node reference.
 */
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

internal class DeleteJobV4(CancellationToken ct) : JobV4(ct)
{
    public override JobType Type => JobType.Delete;

    public required Guid NodeId { get; init; }

    public required NodeReference NodeReference { get; init; }
}
