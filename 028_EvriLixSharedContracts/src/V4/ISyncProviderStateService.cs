/*
 * Exposes the current SyncProviderState, an observable of its changes and a cancellation token,
 * plus async Start and Stop.
 */
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Contracts.V4;

public interface ISyncProviderStateService
{
    SyncProviderState State { get; }
    CancellationToken SyncProviderCancellationToken { get; }
    Observable<SyncProviderState> SyncProviderStateChanged { get; }
    Task Start();
    Task Stop();
}
