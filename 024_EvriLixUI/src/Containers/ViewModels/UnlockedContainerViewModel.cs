/*
 * Drives the signed-in shell: it owns the tab buttons, the feedback banner and the content area,
 * which starts on the activity list and returns to it when logout begins. Sync commands from the
 * view either pause or resume the sync engine on the thread pool, or run a manual refresh whose
 * action depends on the current app state. Each application state change maps to a drop-down
 * status and pushes a readable description into a throttled stream that sets StatusAnnouncement
 * through the dispatcher.
 */
using System.Collections.Concurrent;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.ApplicationState;
using EvriLix.Shared.Contracts.Analytics;
using EvriLix.Shared.Contracts.Core;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileTreeManager;
using EvriLix.Shared.Contracts.JobsModule;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Contracts.Sharing;
using EvriLix.Shared.Contracts.SyncEngine;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data.Messages.Authentication;
using EvriLix.Shared;
using EvriLix.UI.ActivityList.ViewModels;
using EvriLix.UI.ActivityList.ViewModels.Tabs;
using EvriLix.UI.Core;
using EvriLix.UI.Core.Extensions;
using EvriLix.UI.Feedback.Banner.ViewModels;
using EvriLix.UI.Messages;
using R3;
using AsyncRelayCommandOptions = CommunityToolkit.Mvvm.Input.AsyncRelayCommandOptions;

namespace EvriLix.UI.Containers.ViewModels;

public partial class UnlockedContainerViewModel : BaseViewModel,
    INotificationHandler<ApplicationStateChanged>,
    INotificationHandler<ActivateUnlockedScreenMessage>,
    INotificationHandler<LogoutChainStartedMessage>
{
    /// <summary>
    /// Length of the throttle window, so a burst of state changes produces one announcement.
    /// </summary>
    private const int StatusAnnouncementIntervalSeconds = 5;
    /// <summary>
    /// Activity list view model kept as the screen to show at startup and after logout.
    /// </summary>
    private readonly ActivityListViewModel _defaultTab;

    [ObservableProperty]
    private BaseViewModel _contentViewModel;

    [ObservableProperty]
    private string _statusAnnouncement = "";

    [ObservableProperty]
    private DropDownStatus _status;
    private readonly IApplicationStateManager _applicationStateManager;
    private readonly IFailureManager _failureManager;
    private readonly IJobManager _jobManager;
    private readonly IReconciliationService _reconciliationService;
    private readonly IExceptionHandler<UnlockedContainerViewModel> _exceptionHandler;
    private readonly IAnalyticsService _analyticsService;
    private readonly IConnectivityManager _connectivityManager;
    private readonly ISharingInvitationsService _sharingInvitationsService;
    private readonly ISyncEngineManager _syncEngineManager;
    private readonly ILogger<UnlockedContainerViewModel> _logger;
    /// <summary>
    /// Guards RunRefresh against overlapping refreshes, since SyncChanged allows concurrent
    /// executions and two refresh requests could otherwise both run.
    /// </summary>
    private bool _isRefreshing;
    private readonly Subject<string> _stateAnnouncements = new();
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
        FeedbackBannerViewModel feedbackBanner,
        ITimeProvidersSource timeProvidersSource)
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

        // Tabs are sorted by OrderNo once, so the array order is the display order.
        TabViewModels = tabViewModels.OrderBy(t => t.OrderNo).ToArray();
        FeedbackBanner = feedbackBanner;

        // Empty descriptions are dropped, then only the last description in each five-second
        // window passes. DistinctUntilChanged skips a value equal to the one emitted before it: if
        // one window emits Idle and the next sees Syncing then Idle, only the first Idle is
        // announced. ObserveOn sets the property through the dispatcher's time provider.
        _stateAnnouncements
            .Where(description => !string.IsNullOrEmpty(description))
            .ThrottleLast(TimeSpan.FromSeconds(StatusAnnouncementIntervalSeconds), timeProvidersSource.Default)
            .DistinctUntilChanged()
            .ObserveOn(timeProvidersSource.Dispatcher)
            .Subscribe(description => StatusAnnouncement = description);
    }

    public ActivityListViewModel ActivityListViewModel { get; }

    /// <summary>
    /// Concurrent executions keep the command usable while a refresh is running, so pause or resume
    /// is not blocked by it.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = true)]
    private async Task SyncChanged(SyncCommandType type, CancellationToken cancellationToken)
    {
        switch (type)
        {
            case SyncCommandType.Refresh:
                await RunRefresh(cancellationToken);
                break;
            case SyncCommandType.Resume:
                // Resume and Pause run on the thread pool; a false result is treated as failure
                // and reported as a ConnectionError sync state.
                if (!await Task.Run(() => _syncEngineManager.Resume(), cancellationToken))
                    await _applicationStateManager.ChangeSyncState(SyncState.ConnectionError, undoIfRestored: true);
                break;
            case SyncCommandType.Pause:
                if (!await Task.Run(() => _syncEngineManager.Pause(), cancellationToken))
                    await _applicationStateManager.ChangeSyncState(SyncState.ConnectionError, undoIfRestored: true);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }
    }

    public TabButtonViewModel[] TabViewModels { get; }
    public FeedbackBannerViewModel FeedbackBanner { get; }

    private async Task RunRefresh(CancellationToken cancellationToken)
    {
        // Returns at once while a refresh is running; the finally block clears the flag even if a
        // step throws.
        if (_isRefreshing) return;
        _isRefreshing = true;

        try
        {
            _logger.LogInformation("Manual refresh requested in state {State}", _applicationStateManager.CurrentState);

            switch (_applicationStateManager.CurrentState)
            {
                // After a queue failure, the last failed item is retried first and then a full
                // refresh is triggered.
                case AppState.QueueFailure:
                {
                    await Task.Run(() => _failureManager.RetryLastFailed(cancellationToken));
                    await Task.Run(TriggerRefresh, cancellationToken);
                    break;
                }

                // Offline only asks the connectivity manager to check again; no scan runs.
                case AppState.Offline:
                    _connectivityManager.CheckConnection();
                    break;

                default:
                    // Other states refresh only when Idle, or on the login screen outside test
                    // runtime mode; states such as Syncing or ConnectionError do nothing.
                    if (_applicationStateManager.CurrentState == AppState.Idle ||
                        (_applicationStateManager.CurrentState == AppState.LoginScreen &&
                         AppModeReader.GetAppMode() != AppRuntimeMode.Test))
                    {
                        await Task.Run(TriggerRefresh, cancellationToken);
                    }

                    break;
            }
        }
        finally
        {
            _isRefreshing = false;
        }
    }

    [RelayCommand]
    private void Loaded()
    {
        _analyticsService.SendEvent(AnalyticsEvent.ScreenShown, new AnalyticsScreen
            { Screen = ScreenName.LockerListScreen });
    }

    /// <summary>
    /// Loads invitations, then runs the reconciliation scan and the sync engine full scan in order.
    /// Any exception goes to the exception handler instead of propagating, so the task never
    /// faults.
    /// </summary>
    private async Task TriggerRefresh()
    {
        try
        {
            _sharingInvitationsService.LoadInvitations();
            await _reconciliationService.TriggerScan();
            await _syncEngineManager.TriggerFullScan();
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e, "Reconciliation failed during manual refresh");
        }
    }

    public Task Handle(ApplicationStateChanged notification, CancellationToken cancellationToken)
    {
        // Offline is shown as sync in progress, and QueueFailure falls to Unknown like any
        // unmapped state.
        Status = notification.NewState switch
        {
            AppState.Syncing or AppState.Offline => DropDownStatus.SyncInProgress,
            AppState.Idle => DropDownStatus.Idle,
            AppState.ConnectionError => DropDownStatus.CriticalError,
            AppState.AccountDeleted => DropDownStatus.CriticalError,
            AppState.LoginScreen => DropDownStatus.Paused,
            AppState.QueueFailure => DropDownStatus.Unknown,
            _ => DropDownStatus.Unknown
        };

        // The description is queued for the throttled announcement pipeline rather than applied
        // directly.
        _stateAnnouncements.OnNext(notification.NewState.ToDescription());

        return Task.CompletedTask;
    }

    public Task Handle(ActivateUnlockedScreenMessage notification, CancellationToken cancellationToken)
    {
        ContentViewModel = notification.TargetScreen;

        return Task.CompletedTask;
    }

    public Task Handle(LogoutChainStartedMessage notification, CancellationToken cancellationToken)
    {
        // Logout resets the content area to the activity list, so the shell shows that tab again.
        this.ContentViewModel = _defaultTab;

        return Task.CompletedTask;
    }
}
