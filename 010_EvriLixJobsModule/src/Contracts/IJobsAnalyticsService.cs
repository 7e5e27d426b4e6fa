/*
 * Accepts any Job for subscription and returns nothing to the caller.
 */
using EvriLix.JobsModule.Models.Jobs;

namespace EvriLix.JobsModule.Contracts;

internal interface IJobsAnalyticsService
{
    void Subscribe(Job job);
}
