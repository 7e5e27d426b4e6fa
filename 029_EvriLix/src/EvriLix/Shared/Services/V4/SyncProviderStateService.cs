/*
 * Tracks whether the sync provider is running and hands out a cancellation token for its run.
 * Start and Stop are serialised by a one-slot semaphore. Start creates a new token source and
 * publishes Started only from NotRunning. Stop cancels and disposes the source and publishes
 * NotRunning. Repeated calls in the same state do nothing. Subscribers to SyncProviderStateChanged
 * receive the current state when they subscribe.
 */
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Services.V4;

public class SyncProviderStateService : ISyncProviderStateService
{
    private readonly SemaphoreSlim _semaphore = new(1, 1);
    private readonly BehaviorSubject<SyncProviderState> _syncProviderStateSubject = new(SyncProviderState.NotRunning);

    private CancellationTokenSource _syncProviderTokenSource = new();

    public SyncProviderState State => _syncProviderStateSubject.Value;

    public CancellationToken SyncProviderCancellationToken { get; private set; }

    public Observable<SyncProviderState> SyncProviderStateChanged => _syncProviderStateSubject.AsObservable();

    public async Task Start()
    {
        await _semaphore.WaitAsync();

        try
        {
            if (State is not SyncProviderState.NotRunning)
            {
                return;
            }

            _syncProviderTokenSource = new CancellationTokenSource();
            // Consumers read this token; Stop cancels it, which ends work tied to this run.
            SyncProviderCancellationToken = _syncProviderTokenSource.Token;

            _syncProviderStateSubject.OnNext(SyncProviderState.Started);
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
            if (State is SyncProviderState.NotRunning)
            {
                return;
            }

            await _syncProviderTokenSource.CancelAsync();
            _syncProviderTokenSource.Dispose();

            _syncProviderStateSubject.OnNext(SyncProviderState.NotRunning);
        }
        finally
        {
            _semaphore.Release();
        }
    }
}
