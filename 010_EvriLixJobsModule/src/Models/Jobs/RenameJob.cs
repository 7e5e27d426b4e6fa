/*
 * Rename or move job for an existing item, holding the old path, modification time, whether it is
 * a move and whether the target is a file.
 */
using EvriLix.JobsModule.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule.Models.Jobs;

public class RenameJob : Job, IJobForExistingFile
{
    public required string OldPath { get; init; }
    public required long ModTime { get; init; }
    public required bool IsMove { get; init; }
    public required bool IsFile { get; init; }
    public long Usn { get; set; }

    public override JobType Type => JobType.Rename;
}
