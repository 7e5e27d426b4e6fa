/*
 * Job record for a delete, with Type fixed to JobType.Delete.
 */
namespace EvriLix.Shared.Data;

public class DeleteJobInfo : JobInfo
{
    public override JobType Type => JobType.Delete;
}
