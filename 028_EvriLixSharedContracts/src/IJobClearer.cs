/*
 * Removes either all jobs or only the finished ones.
 */
namespace EvriLix.Shared.Contracts;

public interface IJobClearer
{
    void ClearAll();

    void ClearFinished();
}
