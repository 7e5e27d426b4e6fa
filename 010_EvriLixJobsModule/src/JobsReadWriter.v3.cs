using EvriLix.Shared.Contracts;

namespace EvriLix.JobsModule;

/// <summary>
/// Holds jobs with v3 technology. Responsible for storing jobs, providing jobs to views, and managing job states.
/// </summary>
internal class JobsReadWriter : JobsReadWriter<Job>, IJobsWriter, EvriLix.Shared.Contracts.JobsModule.IJobsReader
{
}
