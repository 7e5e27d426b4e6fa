/*
 * Clears jobs, either all of them or only the finished ones.
 */
namespace EvriLix.Shared.Contracts.JobsModule;

public interface IJobClearer
{
    void ClearAll();

    void ClearFinished();
}
