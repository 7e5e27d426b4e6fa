/*
 * Holds the sync provider's current state, a cancellation token and a stream of state changes,
 * with asynchronous Start and Stop.
 */
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Contracts;

public interface ISyncProviderStateService
{
    SyncProviderState State { get; }

    CancellationToken SyncProviderCancellationToken { get; }

    Observable<SyncProviderState> SyncProviderStateChanged { get; }

    Task Start();

    Task Stop();
}
