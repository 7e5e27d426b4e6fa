using EvriLix.Shared.Contracts;

namespace EvriLix.JobsModule;

/// <summary>
/// Holds jobs with v4 technology. Responsible for storing jobs, providing jobs to views, and managing job states.
/// </summary>
internal class JobsReadWriterV4 : JobsReadWriter<JobV4>, IJobsWriterV4, EvriLix.Shared.Contracts.JobsModule.IJobsReader
{
}
