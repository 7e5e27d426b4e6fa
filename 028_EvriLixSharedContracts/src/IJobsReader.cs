/*
 * Exposes jobs as an observable collection plus synchronized views that split them into active,
 * successful, paused and failed sets, with total and completed counts.
 */
using EvriLix.Shared.Data;
using ObservableCollections;

namespace EvriLix.Shared.Contracts;

public interface IJobsReader
{
    IObservableCollection<JobInfo> Jobs { get; }

    int TotalJobCount { get; }

    int CompletedJobCount { get; }

    ISynchronizedView<JobInfo, JobInfo> ActiveJobs { get; }

    ISynchronizedView<JobInfo, JobInfo> SuccessfulJobs { get; }

    ISynchronizedView<JobInfo, JobInfo> PausedJobs { get; }

    ISynchronizedView<JobInfo, JobInfo> FailedJobs { get; }
}
