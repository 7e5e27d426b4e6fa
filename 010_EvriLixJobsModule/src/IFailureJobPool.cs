/*
 * Declares a pool of jobs that can be enqueued, dequeued as an array, and cleared.
 */
#nullable enable

namespace EvriLix.JobsModule;

internal interface IFailureJobPool
{
	void ClearAll();
	void ClearFailed();
	void Enqueue(Job job);
	void RemoveRelatedFailedJobs(IEnumerable<Job> jobs);
	Job[] DequeueJobs();
}
