/*
 * Inert sync provider state service for both contract versions. The state is always Idle, Start
 * and Stop complete at once, the token can never be cancelled, and the state-changed observable
 * never emits or completes.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Shared;

public class NoOpSyncProviderStateService : ISyncProviderStateService, Contracts.V4.ISyncProviderStateService
{
    public SyncProviderState State => SyncProviderState.Idle;

    public Task Start() => Task.CompletedTask;

    public Task Stop() => Task.CompletedTask;

    public CancellationToken SyncProviderCancellationToken { get; } = CancellationToken.None;

    public Observable<SyncProviderState> SyncProviderStateChanged { get; } = Observable.Never<SyncProviderState>();
}
