using EvriLix.Shared.Data;
using ObservableCollections;

namespace EvriLix.Shared.Contracts.JobsModule;

/// <summary>
/// Provides job collections for UI consumption.
/// </summary>
public interface IJobsReader
{
    /// <summary>
    /// Master collection of all jobs.
    /// </summary>
    IObservableCollection<JobInfo> Jobs { get; }

    /// <summary>
    /// Synchronized view with jobs retaining status "InProgress".
    /// </summary>
    ISynchronizedView<JobInfo, JobInfo> ActiveJobs { get; }

    /// <summary>
    /// Synchronized view with jobs retaining status "Completed".
    /// </summary>
    ISynchronizedView<JobInfo, JobInfo> SuccessfulJobs { get; }

    /// <summary>
    /// Synchronized view with jobs retaining status "Paused".
    /// </summary>
    ISynchronizedView<JobInfo, JobInfo> PausedJobs { get; }

    /// <summary>
    /// Synchronized view with jobs retaining status "Failed".
    /// </summary>
    ISynchronizedView<JobInfo, JobInfo> FailedJobs { get; }
}
