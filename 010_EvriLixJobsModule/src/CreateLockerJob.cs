/*
 * Describes a job that creates a locker, carrying the locker's name and modification time.
 */
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

public class CreateLockerJob : Job
{
    public required string LockerName { get; init; }

    public required long ModTime { get; init; }

    public override JobType Type => JobType.CreateLocker;
}
