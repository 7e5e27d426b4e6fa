/*
 * Declares adding, removing and clearing jobs; the type parameter is contravariant, so a writer
 * for a base job type fits where a derived one is expected.
 */
using EvriLix.Shared.Contracts;

#nullable enable

namespace EvriLix.JobsModule;

internal interface IJobsWriter<in TJob> where TJob : IJob<TJob>
{
	void AddJob(TJob jobs);
	void RemoveJob(TJob job);
	void ClearAll();
	void ClearFinished();
	void ClearFailed();
}
