/*
 * Forwards ClearAll and ClearFinished straight to the V4 jobs writer, with no logic of its own.
 */
using EvriLix.JobsModule.Contracts;
using EvriLix.Shared.Contracts.JobsModule;

namespace EvriLix.JobsModule.Services.V4;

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
