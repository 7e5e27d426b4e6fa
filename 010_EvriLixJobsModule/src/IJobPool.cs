/*
 * Declares a state-clearing pool, plus a typed form that adds job arrays and exposes in-progress
 * jobs by string key.
 */
#nullable enable

namespace EvriLix.JobsModule;

internal interface IJobPool
{
	void ClearState();
}

internal interface IJobPool<T> : IJobPool where T : Job
{
	Task AddRange(T[] jobs);
	System.Collections.Concurrent.ConcurrentDictionary<string, T> JobsInProgress { get; }
}
