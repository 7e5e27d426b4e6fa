/*
 * Implements the sync-provider state service with no behaviour: the state stays Unknown, Start and
 * Stop finish at once, the token never cancels, and the change stream never emits.
 */
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Services;

public class NoOpSyncProviderStateService : ISyncProviderStateService
{
    public SyncProviderState State => SyncProviderState.Unknown;

    public Task Start() => Task.CompletedTask;

    public Task Stop() => Task.CompletedTask;

    public CancellationToken SyncProviderCancellationToken { get; } = CancellationToken.None;

    public Observable<SyncProviderState> SyncProviderStateChanged { get; } = Observable.Never<SyncProviderState>();
}
