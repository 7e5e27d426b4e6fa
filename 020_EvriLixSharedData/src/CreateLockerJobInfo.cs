/*
 * Job record for a locker creation, with Type fixed to JobType.CreateLocker.
 */
namespace EvriLix.Shared.Data;

public class CreateLockerJobInfo : JobInfo
{
    public override JobType Type => JobType.CreateLocker;
}
