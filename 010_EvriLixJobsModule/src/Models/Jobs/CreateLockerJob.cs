/*
 * Job for creating a locker, holding its name and modification time.
 */
using EvriLix.Shared.Data;
using System;

namespace EvriLix.JobsModule.Models.Jobs;

public class CreateLockerJob : Job
{
    public required string LockerName { get; init; }
    public required long ModTime { get; init; }

    public override JobType Type => JobType.CreateLocker;
}
