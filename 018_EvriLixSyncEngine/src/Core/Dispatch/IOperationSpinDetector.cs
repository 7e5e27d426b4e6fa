/*
 * Exposes only a read-only count of how many times detection tripped.
 */
namespace EvriLix.SyncEngine.Core.Dispatch;

public interface IOperationSpinDetector
{
    int TripCount { get; }
}
