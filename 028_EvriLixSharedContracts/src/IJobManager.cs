/*
 * Controls job processing: start, pause, pause until jobs finish, resume, and count jobs.
 */
namespace EvriLix.Shared.Contracts;

public interface IJobManager
{
    int JobsCount { get; }

    Task Start();

    Task Pause();

    Task PauseAndWaitForJobsToFinish();

    Task Resume();
}
