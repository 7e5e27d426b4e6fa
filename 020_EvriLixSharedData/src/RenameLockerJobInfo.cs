/*
 * Job record for a locker rename, with Type fixed to JobType.RenameLocker.
 */
namespace EvriLix.Shared.Data;

public class RenameLockerJobInfo : JobInfo
{
    public override JobType Type => JobType.RenameLocker;
}
