/*
 * Contract for a cancellable asynchronous check that reports reachability as a boolean.
 */
namespace EvriLix.SyncEngine.Contracts;

internal interface IBackendProbe
{
    ValueTask<bool> TryReachAsync(CancellationToken ct);
}
