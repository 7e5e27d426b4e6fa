/*
 * Resets job state by delegating to collaborators: ClearAll empties every injected job pool and
 * then the failure pool, and ClearFinished hands removal of finished jobs to the jobs writer.
 */
using EvriLix.Shared.Contracts;

namespace EvriLix.JobsModule;

internal class JobClearer : IJobClearer
{
    private readonly IFailureJobPool _failureJobPool;
    private readonly IJobsWriter _jobsWriter;
    private readonly IEnumerable<IJobPool> _jobPools;

    public JobClearer(
        IEnumerable<IJobPool> jobPools,
        IFailureJobPool failureJobPool,
        IJobsWriter jobsWriter)
    {
        _jobPools = jobPools;
        _failureJobPool = failureJobPool;
        _jobsWriter = jobsWriter;
    }

    public void ClearAll()
    {
        foreach (var jobPool in _jobPools)
        {
            jobPool.ClearState();
        }

        _failureJobPool.ClearAll();
    }

    public void ClearFinished()
    {
        _jobsWriter.ClearFinished();
    }
}
