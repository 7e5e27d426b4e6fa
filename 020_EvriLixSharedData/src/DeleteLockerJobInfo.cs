/*
 * Job record for a locker deletion, with Type fixed to JobType.DeleteLocker.
 */
namespace EvriLix.Shared.Data;

public class DeleteLockerJobInfo : JobInfo
{
    public override JobType Type => JobType.DeleteLocker;
}
