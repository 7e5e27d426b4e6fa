/*
 * Contract for a job pool that is filled one job at a time, drained as an array and cleared wholly
 * or of failed entries.
 */
using EvriLix.JobsModule.Models.Jobs;

namespace EvriLix.JobsModule.Contracts;

internal interface IFailureJobPool
{
    void ClearAll();
    void ClearFailed();
    void Enqueue(Job job);
    void RemoveRelatedFailedJobs(IEnumerable<Job> jobs);
    Job[] DequeueJobs();
}
