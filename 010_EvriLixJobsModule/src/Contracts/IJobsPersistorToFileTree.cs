using EvriLix.JobsModule.Models.Jobs;

namespace EvriLix.JobsModule.Contracts;

/// <summary>
/// Writes the results of finished jobs into the file tree.
/// </summary>
internal interface IJobsPersistorToFileTree
{
    /// <summary>
    /// Applies successful and finished jobs to the file tree.
    /// </summary>
    /// <param name="jobs">Jobs that contain copy - not the one from the app state.</param>
    Task PersistJobs(IReadOnlyCollection<Job> jobs, CancellationToken cancellationToken = default);
}
