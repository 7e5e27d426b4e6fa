/*
 * TJob is contravariant, so a writer for a base job type serves derived ones.
 */
using EvriLix.Shared.Contracts.JobsModule;

namespace EvriLix.JobsModule.Contracts;

internal interface IJobsWriter<in TJob>
    where TJob : IJob<TJob>
{
    void AddJob(TJob jobs);
    void RemoveJob(TJob job);
    void ClearAll();
    void ClearFinished();
    void ClearFailed();
}
