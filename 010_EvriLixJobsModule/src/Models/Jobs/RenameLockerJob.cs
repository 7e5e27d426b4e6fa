/*
 * Job with no extra data whose type is RenameLocker.
 */
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule.Models.Jobs;

public class RenameLockerJob : Job
{
    public override JobType Type => JobType.RenameLocker;
}
