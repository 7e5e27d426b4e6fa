/*
 * Tracks whether the sync provider is started and publishes each state change through an R3
 * BehaviorSubject. New subscribers therefore get the current state at once. A one-slot semaphore
 * serialises Start and Stop. Start moves from NotStarted to Paused and issues a fresh cancellation
 * token. Stop cancels and disposes that token's source and returns to NotStarted. Start in any
 * state other than NotStarted, or Stop while NotStarted, does nothing.
 */
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared;

public class SyncProviderStateService : ISyncProviderStateService, Contracts.V4.ISyncProviderStateService
{
    private readonly SemaphoreSlim _semaphore = new(1, 1);

    private readonly BehaviorSubject<SyncProviderState> _syncProviderStateSubject = new(SyncProviderState.NotStarted);

    private CancellationTokenSource _syncProviderTokenSource = new();

    public SyncProviderState State => _syncProviderStateSubject.Value;

    public CancellationToken SyncProviderCancellationToken { get; private set; }

    public Observable<SyncProviderState> SyncProviderStateChanged => _syncProviderStateSubject.AsObservable();

    public async Task Start()
    {
        await _semaphore.WaitAsync();
        try
        {
            if (State is not SyncProviderState.NotStarted)
            {
                return;
            }

            // A new source is needed because Stop cancels and disposes the previous one. Callers
            // should read SyncProviderCancellationToken after Start returns.
            _syncProviderTokenSource = new CancellationTokenSource();
            SyncProviderCancellationToken = _syncProviderTokenSource.Token;
            _syncProviderStateSubject.OnNext(SyncProviderState.Paused);
        }
        finally
        {
            _semaphore.Release();
        }
    }

    public async Task Stop()
    {
        await _semaphore.WaitAsync();
        try
        {
            if (State is SyncProviderState.NotStarted)
            {
                return;
            }

            // The token is cancelled before NotStarted is published, so observers reacting to the
            // state change find the work already cancelled. The property keeps returning that
            // cancelled token until the next Start.
            await _syncProviderTokenSource.CancelAsync();
            _syncProviderTokenSource.Dispose();
            _syncProviderStateSubject.OnNext(SyncProviderState.NotStarted);
        }
        finally
        {
            _semaphore.Release();
        }
    }
}
