/*
 * The non-generic base lets pools of any job type be cleared through one interface type.
 */
using System.Collections.Concurrent;
using EvriLix.JobsModule.Models.Jobs;

namespace EvriLix.JobsModule.Contracts;

internal interface IJobPool
{
    void ClearState();
}

internal interface IJobPool<T> : IJobPool
    where T : Job
{
    Task AddRange(T[] jobs);
    /// <summary>
    /// In-progress jobs are keyed by string and held in a concurrent dictionary.
    /// </summary>
    ConcurrentDictionary<string, T> JobsInProgress { get; }
}
