/*
 * Declares async persistence of a read-only job collection, with optional cancellation.
 */
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

internal interface IJobsPersistorToFileTree
{
	Task PersistJobs(IReadOnlyCollection<Job> jobs, CancellationToken cancellationToken = default);
}
