/*
 * Drives the signed-in container: it picks the screen shown, orders the tab buttons, turns
 * application state into a dropdown status and runs the sync commands. Status comes from two
 * inputs kept in fields, the last application state and the activity list's HasSyncActions flag,
 * and RefreshStatus recomputes it whenever either changes. Each state change is also pushed into
 * an announcement stream. That stream is filtered, throttled and moved to the dispatcher before it
 * sets StatusAnnouncement. The SyncChanged command sends Refresh through RunRefresh, which picks a
 * step by state, and sends Resume or Pause to the sync engine.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;
using EvriLix.UI.Core.Extensions;
using R3;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.UI;

public partial class UnlockedContainerViewModel :
    BaseViewModel,
    INotificationHandler<ApplicationStateChanged>,
    INotificationHandler<ActivateUnlockedScreenMessage>,
    INotificationHandler<LogoutChainStartedMessage>
{
    /// <summary>
    /// Window length, in seconds, over which state announcements are throttled.
    /// </summary>
    private const int StatusAnnouncementIntervalSeconds = 5;
    private readonly IApplicationStateManager _applicationStateManager;
    private readonly IFailureManager _failureManager;
    private readonly IJobManager _jobManager;
    private readonly IReconciliationService _reconciliationService;
    private readonly IExceptionHandler<UnlockedContainerViewModel> _exceptionHandler;
    private readonly IAnalyticsService _analyticsService;
    private readonly IConnectivityManager _connectivityManager;
    private readonly ISharingInvitationsService? _sharingInvitationsService;
    private readonly ISyncEngineManager? _syncEngineManager;
    private readonly ILogger<UnlockedContainerViewModel> _logger;
    /// <summary>
    /// Same instance as ActivityListViewModel; it becomes the content again on logout.
    /// </summary>
    private readonly ActivityListViewModel _defaultTab;

    public ActivityListViewModel ActivityListViewModel { get; }

    private readonly Subject<string> _stateAnnouncements = new();

    [ObservableProperty]
    private string _statusAnnouncement = string.Empty;

    /// <summary>
    /// Starts as Unlocked, so a status computed before any ApplicationStateChanged arrives maps to
    /// Syncing.
    /// </summary>
    private AppState _appState = AppState.Unlocked;
    /// <summary>
    /// Guards RunRefresh. The command allows concurrent executions, so without this flag
    /// overlapping refreshes would run side by side.
    /// </summary>
    private bool _isRefreshing;
    private bool _hasSyncActions;

    public UnlockedContainerViewModel(
        TabButtonViewModel[] tabViewModels,
        IApplicationStateManager applicationStateManager,
        IFailureManager failureManager,
        IJobManager jobManager,
        ActivityListViewModel activityListViewModel,
        IReconciliationService reconciliationService,
        IExceptionHandler<UnlockedContainerViewModel> exceptionHandler,
        IAnalyticsService analyticsService,
        IConnectivityManager connectivityManager,
        ISharingInvitationsService sharingInvitationsService,
        ISyncEngineManager syncEngineManager,
        ILogger<UnlockedContainerViewModel> logger,
        ITimeProvidersSource timeProvidersSource
    )
    {
        _reconciliationService = reconciliationService;
        _exceptionHandler = exceptionHandler;
        ActivityListViewModel = activityListViewModel;
        _applicationStateManager = applicationStateManager;
        _failureManager = failureManager;
        _jobManager = jobManager;
        _analyticsService = analyticsService;
        _connectivityManager = connectivityManager;
        _sharingInvitationsService = sharingInvitationsService;
        _syncEngineManager = syncEngineManager;
        _logger = logger;
        _defaultTab = activityListViewModel;
        ContentViewModel = _defaultTab;
        // OrderBy is stable, so tabs with equal OrderNo keep their injected order.
        TabViewModels = tabViewModels.OrderBy(t => t.OrderNo).ToArray();

        // Each emitted flag is stored and the status is recomputed; exceptionHandler is passed
        // along with the subscription.
        activityListViewModel.HasSyncActions.SubscribeHandled(
            has =>
            {
                _hasSyncActions = has;
                RefreshStatus();
            },
            exceptionHandler);

        // Example: if the states Unlocked, Processing and Unlocked arrive within 5 seconds, only
        // the last description is emitted. DistinctUntilChanged then drops it if it matches the
        // last one announced. Empty descriptions never reach the throttle, and ObserveOn sets the
        // property on the dispatcher.
        _stateAnnouncements
            .Where(description => !string.IsNullOrEmpty(description))
            .ThrottleLast(TimeSpan.FromSeconds(StatusAnnouncementIntervalSeconds), timeProvidersSource.Default)
            .DistinctUntilChanged()
            .ObserveOn(timeProvidersSource.Dispatcher)
            .Subscribe(description => StatusAnnouncement = description);
    }

    public TabButtonViewModel[] TabViewModels { get; }

    [RelayCommand(AllowConcurrentExecutions = true)]
    private async Task SyncChanged(SyncCommandType type, CancellationToken cancellationToken)
    {
        switch (type)
        {
            case SyncCommandType.Refresh:
                await RunRefresh(cancellationToken);
                break;
            case SyncCommandType.Resume:
                // If the engine reports false for either Resume or Pause, the sync state is set to
                // Paused.
                if (!await Task.Run(() => _syncEngineManager!.Resume(), cancellationToken))
                {
                    await _applicationStateManager.ChangeSyncState(SyncState.Paused, true);
                }
                break;
            case SyncCommandType.Pause:
                if (!await Task.Run(() => _syncEngineManager!.Pause(), cancellationToken))
                {
                    await _applicationStateManager.ChangeSyncState(SyncState.Paused, true);
                }
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }
    }

    private async Task RunRefresh(CancellationToken cancellationToken)
    {
        // A refresh requested while another is running returns at once. The finally block clears
        // the flag even when a step throws, so later refreshes are not blocked.
        if (_isRefreshing)
            return;
        _isRefreshing = true;

        try
        {
            _logger.LogInformation("Manual refresh requested in state {State}", _applicationStateManager.CurrentState);

            // Malfunctioned retries the last failure and then rescans. Offline only rechecks the
            // connection. Unlocked, and Online in CloudSafe mode, rescan. Every other state gets
            // only the log line.
            switch (_applicationStateManager.CurrentState)
            {
                case AppState.Malfunctioned:
                    await Task.Run(() => _failureManager.RetryLastFailed(cancellationToken));
                    await Task.Run(TriggerRefresh, cancellationToken);
                    break;
                case AppState.Offline:
                    _connectivityManager.CheckConnection();
                    break;
                case AppState.Online when AppModeReader.GetAppMode() == AppRuntimeMode.CloudSafe:
                case AppState.Unlocked:
                    await Task.Run(TriggerRefresh, cancellationToken);
                    break;
            }
        }
        finally
        {
            _isRefreshing = false;
        }
    }

    /// <summary>
    /// Runs through the generated LoadedCommand, which the view executes when it loads.
    /// </summary>
    [RelayCommand]
    private void Loaded()
    {
        _analyticsService.SendEvent(AnalyticsEvent.ScreenView, new AnalyticsScreen
        {
            Screen = ScreenName.CloudSync
        });
    }

    /// <summary>
    /// Runs the steps in order. The first exception skips the remaining steps and is caught and
    /// handed to the exception handler.
    /// </summary>
    private async Task TriggerRefresh()
    {
        try
        {
            _sharingInvitationsService!.LoadInvitations();
            await _reconciliationService.TriggerScan();
            await _syncEngineManager!.TriggerFullScan();
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsError(ex, "Reconciliation failed during manual refresh", true);
        }
    }

    public Task Handle(ApplicationStateChanged notification, CancellationToken cancellationToken)
    {
        _appState = notification.NewState;
        RefreshStatus();

        // Enqueue every state transition, including transient ones (e.g. Unlocked -> Processing -> Unlocked),
        // so the 5s throttle gives screen-reader users consistent feedback during manual refresh.
        _stateAnnouncements.OnNext(notification.NewState.ToDescription());

        return Task.CompletedTask;
    }

    private void RefreshStatus()
    {
        // Example: with pending sync actions, Online maps to Synced and is shown as Action, while
        // Paused stays Paused. States not listed also fall through to Action.
        var mapped = _appState switch
        {
            AppState.Processing or AppState.Offline => DropDownStatus.Offline,
            AppState.Unlocked => DropDownStatus.Syncing,
            AppState.Paused => DropDownStatus.Paused,
            AppState.Locked => DropDownStatus.Paused,
            AppState.Online => DropDownStatus.Synced,
            AppState.Malfunctioned => DropDownStatus.Action,
            _ => DropDownStatus.Action
        };

        // Unacknowledged conflict actions downgrade transient soft-success states to Action.
        Status = _hasSyncActions && mapped is DropDownStatus.Synced or DropDownStatus.Syncing
            ? DropDownStatus.Action
            : mapped;
    }

    public Task Handle(ActivateUnlockedScreenMessage notification, CancellationToken cancellationToken)
    {
        ContentViewModel = notification.TargetScreen;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Resets to the activity list so the next session does not open on the previous screen.
    /// </summary>
    public Task Handle(LogoutChainStartedMessage notification, CancellationToken cancellationToken)
    {
        ContentViewModel = _defaultTab;
        return Task.CompletedTask;
    }

    [ObservableProperty]
    private BaseViewModel? _contentViewModel;

    [ObservableProperty]
    private DropDownStatus _status;
}
