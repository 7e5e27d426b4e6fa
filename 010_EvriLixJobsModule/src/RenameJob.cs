/*
 * A rename or move job with old path, modification time and file flag; of its own properties only
 * Usn stays settable.
 */
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

public class RenameJob : Job, IJobForExistingFile
{
    public required string OldPath { get; init; }

    public required long ModTime { get; init; }

    public required bool IsMove { get; init; }

    public required bool IsFile { get; init; }

    public long Usn { get; set; }

    public override JobType Type => JobType.Rename;
}
