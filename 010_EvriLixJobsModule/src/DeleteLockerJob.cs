/*
 * A job that deletes a locker; it adds no data of its own.
 */
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

public class DeleteLockerJob : Job
{
    public override JobType Type => JobType.DeleteLocker;
}
