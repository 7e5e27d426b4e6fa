/*
 * Job record for a rename, which also requires an IsMove flag.
 */
namespace EvriLix.Shared.Data;

public class RenameJobInfo : JobInfo
{
    public override JobType Type => JobType.Rename;
    public required bool IsMove { get; init; }
}
