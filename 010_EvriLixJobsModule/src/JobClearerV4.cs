/*
 * Forwards both clear operations straight to the jobs writer without adding any logic of its own.
 */
using EvriLix.Shared.Contracts;

namespace EvriLix.JobsModule;

internal class JobClearerV4 : IJobClearer
{
	private readonly IJobsWriterV4 _jobsWriter;

	public JobClearerV4(IJobsWriterV4 jobsWriter)
	{
		_jobsWriter = jobsWriter;
	}

	public void ClearAll()
	{
		_jobsWriter.ClearAll();
	}

	public void ClearFinished()
	{
		_jobsWriter.ClearFinished();
	}
}
