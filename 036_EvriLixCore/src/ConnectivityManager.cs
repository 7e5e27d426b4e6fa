using System;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Core;

/// <summary>
/// Turns network-change events, manual requests and a periodic poll into a verified online state
/// and pushes changes into the sync state.
/// </summary>
internal sealed class ConnectivityManager : IConnectivityManager, IDisposable, EvriLix.Shared.Contracts.Core.IConnectivityManager
{
    /// <summary>
    /// Seconds between safety-net polls, 300 being five minutes.
    /// </summary>
    public const int SAFETY_NET_PERIOD = 300;
    /// <summary>
    /// Bursts of change events within two seconds collapse into one check.
    /// </summary>
    private static readonly TimeSpan NetworkChangeDebounce = TimeSpan.FromSeconds(2);
    private readonly CompositeDisposable _subscriptions;
    private readonly Subject<Unit> _manualCheckRequested;

    private readonly BehaviorSubject<bool> _connectionState;
    public Observable<bool> ConnectionState => _connectionState.DistinctUntilChanged();
    public Observable<bool> NetworkChangeVerified { get; }

    public ConnectivityManager(IConnectivityChecker checker, IApplicationStateManager appStateManager,
        ITimeProvidersSource timeProvidersSource, INetworkStatusNotifier networkStatusNotifier,
        IExceptionHandler<ConnectivityManager> exceptionHandler)
    {
        _manualCheckRequested = new Subject<Unit>();

        // Seeded with a synchronous read so ConnectionState has a value before the first event.
        _connectionState = new BehaviorSubject<bool>(checker.HasConnection());

        /*
         A network change event can be caused by almost any change in the network, so it is
         verified against the actual connectivity signal before being acted on, instead of
         trusting the event itself.
        */
        var networkChangeDebounce = networkStatusNotifier.StatusChanged
            .Debounce(NetworkChangeDebounce);

        /*
         Safety net for a lost network-change event. Queries the network state only, never
         touches the API.
        */
        var periodicCheck = NlObservable.VariableInterval(SAFETY_NET_PERIOD, _ => SAFETY_NET_PERIOD,
            x => TimeSpan.FromSeconds(x), timeProvidersSource.Default);

        // Query once even though both downstream subscribers need the same read. Without
        // Publish the query would run once per subscriber.
        var verifiedNetworkState = Observable.Merge(networkChangeDebounce, _manualCheckRequested, periodicCheck)
            .ObserveOn(timeProvidersSource.Default)
            .Select(_ => (
                IsOnline: checker.HasConnection(),
                Identity: checker.GetNetworkIdentity()))
            .Publish();

        /*
         Identity only matters while the network is up. Ignoring it while offline keeps the
         offline -> online transition from being hidden by a DistinctUntilChanged that
         compares the whole tuple.
        */
        NetworkChangeVerified = verifiedNetworkState
            .DistinctUntilChangedBy(r => (r.IsOnline, r.IsOnline ? r.Identity : null))
            .Select(r => r.IsOnline);

        _subscriptions =
        [
            verifiedNetworkState.Select(r => r.IsOnline).Subscribe(_connectionState.AsObserver()),
            _connectionState.DistinctUntilChanged().Skip(1).SelectAwait(async (isOnline, ct) =>
            {
                await appStateManager.ChangeSyncState(SyncState.LostConnection, !isOnline).ConfigureAwait(false);
            }).SubscribeHandled(exceptionHandler),
            verifiedNetworkState.Connect()
        ];
    }

    /// <summary>
    /// Forces an immediate verified read outside the debounce and poll.
    /// </summary>
    public void CheckConnection()
    {
        _manualCheckRequested.OnNext(Unit.Default);
    }

    public void Dispose()
    {
        _subscriptions.Dispose();
    }
}
