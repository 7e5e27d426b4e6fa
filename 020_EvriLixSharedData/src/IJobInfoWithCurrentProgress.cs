/*
 * Exposes a job's current progress as a read-only double.
 */
namespace EvriLix.Shared.Data;

public interface IJobInfoWithCurrentProgress
{
    double CurrentProgress { get; }
}
