/*
 * Finalizes a single job, with T constrained to JobV4 types.
 */
using EvriLix.JobsModule.Models.Jobs.V4;

namespace EvriLix.JobsModule.Contracts.V4;

internal interface IFinalizeJobService<T> where T : JobV4
{
    void FinalizeJob(T job);
}
