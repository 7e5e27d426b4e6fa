/*
 * Contract for job types that expose a read-only Progress value.
 */
namespace EvriLix.Shared.Data.Interfaces;

public interface IJobInfoWithProgress
{
    double Progress { get; }
}
