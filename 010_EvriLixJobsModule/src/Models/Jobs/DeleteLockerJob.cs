/*
 * Job with no extra data whose type is DeleteLocker.
 */
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule.Models.Jobs;

public class DeleteLockerJob : Job
{
    public override JobType Type => JobType.DeleteLocker;
}
