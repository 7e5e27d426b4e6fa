/*
 * Resets job state: it can clear every registered job pool together with the failure pool, or pass
 * the removal of finished jobs to the jobs writer.
 */
using EvriLix.JobsModule.Contracts;
using EvriLix.Shared.Contracts.JobsModule;

namespace EvriLix.JobsModule.Services
{
    internal class JobClearer : IJobClearer
    {
        private readonly IFailureJobPool _failureJobPool;
        private readonly IJobsWriter _jobsWriter;
        private readonly IEnumerable<IJobPool> _jobPools;

        public JobClearer(IEnumerable<IJobPool> jobPools, IFailureJobPool failureJobPool, IJobsWriter jobsWriter)
        {
            _jobPools = jobPools;
            _failureJobPool = failureJobPool;
            _jobsWriter = jobsWriter;
        }

        public void ClearAll()
        {
            // Every injected pool is reset before the failure pool is cleared.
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
}
