/*
 * A job that renames a locker; it adds no data of its own.
 */
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

public class RenameLockerJob : Job
{
    public override JobType Type => JobType.RenameLocker;
}
