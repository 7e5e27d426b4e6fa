/*
 * A delete job whose IsFile flag tells file from non-file targets.
 */
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

public class DeleteJob : Job
{
    public required bool IsFile { get; init; }

    public override JobType Type => JobType.Delete;
}
