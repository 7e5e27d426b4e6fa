/*
 * Delete job; IsFile tells whether the target is a file.
 */
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule.Models.Jobs;

public class DeleteJob : Job
{
    public required bool IsFile { get; init; }

    public override JobType Type => JobType.Delete;
}
