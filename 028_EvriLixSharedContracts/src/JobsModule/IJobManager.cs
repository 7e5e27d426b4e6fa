/*
 * Starts, pauses and resumes job processing. One pause variant also waits for running jobs to
 * finish, and JobsCount gives the current count.
 */
namespace EvriLix.Shared.Contracts.JobsModule;

public interface IJobManager
{
    Task Start();

    Task Pause();

    Task PauseAndWaitForJobsToFinish();

    Task Resume();

    int JobsCount { get; }
}
