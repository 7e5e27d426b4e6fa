using System;
using EvriLix.Shared.Contracts.ApplicationState;
using EvriLix.Shared.Contracts.Core;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared;
using R3;
using Windows.Networking.Connectivity;

namespace EvriLix.Core.Services;

internal sealed class ConnectivityManager : IConnectivityManager, IDisposable
{
    /// <summary>
    /// Interval of the periodic fallback check, in seconds, so 300 is every 5 minutes.
    /// </summary>
    public const int SAFETY_NET_PERIOD = 300;

    /// <summary>
    /// Windows raises several NetworkStatusChanged events for one change. Debouncing them into one
    /// check avoids a burst of checks.
    /// </summary>
    private static readonly TimeSpan NetworkChangeDebounce = TimeSpan.FromSeconds(2);

    private readonly CompositeDisposable _subscriptions;

    private readonly Subject<Unit> _manualCheckRequested;

    // Represents whether the device has an active Internet connection.
    // Maps directly to WinRT's NetworkConnectivityLevel.InternetAccess.
    // You can subscribe to this to sync your IsOfflineMode with reality.
    private readonly BehaviorSubject<bool> _connectionState;
    public Observable<bool> ConnectionState => _connectionState.DistinctUntilChanged();

    public Observable<bool> NetworkChangeVerified { get; }


    public ConnectivityManager(
        IConnectivityChecker checker,
        IApplicationStateManager appStateManager,
        ITimeProvidersSource timeProvidersSource,
        IExceptionHandler<ConnectivityManager> exceptionHandler
    )
    {
        _manualCheckRequested = new Subject<Unit>();
        // The initial value comes from a synchronous check. Subscribers therefore get a state
        // right away, before any event or tick arrives.
        _connectionState = new BehaviorSubject<bool>(checker.HasConnection());

        // When the app loses connection, this constructor does not fully reflect the current network layer status.
        // Initial settling delay and the later changes are handled by periodical checks.
        var eventEmitter = Observable.FromEvent<NetworkStatusChangedEventHandler>(
                h => _ => h(),
                h => NetworkInformation.NetworkStatusChanged += h,
                h => NetworkInformation.NetworkStatusChanged -= h
            )
            .Debounce(NetworkChangeDebounce);

        // The periodic check covers changes that raised no OS event.
        var periodTicker = NlObservable.VariableInterval(
            SAFETY_NET_PERIOD, _ => SAFETY_NET_PERIOD, f => TimeSpan.FromSeconds(f),
            timeProvidersSource.Default
        );

        // Inputs for verification to filter out redundant checks out.
        // Used for refreshing sync on reconnection.
        var networkSignalChange = new[]
        {
            eventEmitter,
            _manualCheckRequested,
            periodTicker
        }
        .Merge().ObserveOn(timeProvidersSource.Default);

        // This subject avoids redundant connectivity checks in a short timeframe, e.g. forced call to check the connection does not need to
        // check against the actual connection if one of the the periodic or event-driven checks was running
        // a short while ago. This subject is controlling these situations.
        var activeConnectivityState = networkSignalChange.Select(_ => (hasConnection: checker.HasConnection(), identity: checker.GetNetworkIdentity()))
            .Publish();

        // The identity only counts while connected. So switching between networks emits a value,
        // but changes to identity while offline do not.
        NetworkChangeVerified = activeConnectivityState
            .DistinctUntilChangedBy(r => (r.hasConnection, identity: r.hasConnection ? r.identity : null))
            .Select(r => r.hasConnection);

        _subscriptions = new CompositeDisposable
        {
            // Connectivity provider change propagation
            activeConnectivityState
                .Select(r => r.hasConnection)
                .Subscribe(_connectionState.AsObserver()),

            // Sync status change for online mode
            _connectionState.DistinctUntilChanged().Skip(1)
                .SelectAwait(async (isOnline, ct) =>
                    await appStateManager
                        .ChangeSyncState(SyncState.Disconnected, !isOnline)
                        .ConfigureAwait(false)
                )
                .SubscribeHandled(exceptionHandler),
            activeConnectivityState.Connect()

        };
    }

    public void CheckConnection() => _manualCheckRequested.OnNext(Unit.Default);

    public void Dispose() => _subscriptions.Dispose();
}
