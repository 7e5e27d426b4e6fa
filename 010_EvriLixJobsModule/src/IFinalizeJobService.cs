/*
 * Declares finalization of one job, with the job type limited to JobV4 and its subtypes.
 */
#nullable enable

namespace EvriLix.JobsModule;

internal interface IFinalizeJobService<T> where T : JobV4
{
	void FinalizeJob(T job);
}
