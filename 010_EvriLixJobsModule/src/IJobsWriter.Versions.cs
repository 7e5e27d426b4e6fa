using EvriLix.Shared.Contracts;

namespace EvriLix.JobsModule;

/// <summary>The job list writer of the V3 engine's jobs.</summary>
internal interface IJobsWriter : IJobsWriter<Job>
{
}

/// <summary>The job list writer of the V4 engine's jobs.</summary>
internal interface IJobsWriterV4 : IJobsWriter<JobV4>
{
}
