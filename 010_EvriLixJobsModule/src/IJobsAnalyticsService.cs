/*
 * Declares subscribing a single job to analytics.
 */
#nullable enable

namespace EvriLix.JobsModule;

internal interface IJobsAnalyticsService
{
	void Subscribe(Job job);
}
