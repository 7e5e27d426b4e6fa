/*
 * Builds the activity list that the UI binds to. One observable list holds sync-action rows at the
 * top and job rows after them, and Items exposes a synchronized view of that list. Job changes are
 * throttled to 100 ms and moved to the dispatcher. One subscription then refreshes the summary
 * text. Another picks the visible jobs, disposes the previous rows and inserts new rows built by
 * the factory. Sync-action rows come from their own source and replace only the leading block,
 * while commands check connectivity, clear finished jobs, open key-reset dialogs and start an
 * external link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using EvriLix.Resources;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;
using ObservableCollections;
using R3;

namespace EvriLix.UI;

public partial class ActivityListViewModel : BaseViewModel, INotificationHandler<ApplicationStateChanged>
{
    private readonly ResetMasterKeyDialogViewModel _resetMasterKeyDialogViewModel;
    private readonly ResetRecoveryKeyDialogViewModel _resetRecoveryKeyDialogViewModel;
    private readonly IJobClearer _jobClearer;
    private readonly IConnectivityManager _connectivityManager;
    private readonly IJobsReader _jobsReader;
    private readonly IProcessStartService _processStartService;

    // Number of leading sync-action rows. The factory-built job rows replace
    // only the items following them.
    private int _syncActionRowCount;

    public ActivityListViewModel(
        SharingInvitationsListViewModel sharingInvitationsListViewModel,
        ResetMasterKeyDialogViewModel resetMasterKeyDialogViewModel,
        ResetRecoveryKeyDialogViewModel resetRecoveryKeyDialogViewModel,
        IMainThreadScheduler timeProvider,
        IJobsReader jobsReader,
        IMediator mediator,
        IJobClearer jobClearer,
        IExceptionHandler<ActivityListViewModel> exceptionHandler,
        IJobActivityViewModelFactory activityListViewModelFactory,
        IConnectivityManager connectivityManager,
        ISharingInvitationsService sharingInvitationsService,
        ISyncActionRowsSource syncActionRowsSource,
        IProcessStartService processStartService,
        ITimeProvidersSource timeProvidersSource)
    {
        _processStartService = processStartService;
        SharingInvitationsListViewModel = sharingInvitationsListViewModel;
        _resetMasterKeyDialogViewModel = resetMasterKeyDialogViewModel;
        _resetRecoveryKeyDialogViewModel = resetRecoveryKeyDialogViewModel;
        _jobClearer = jobClearer;
        _connectivityManager = connectivityManager;
        _jobsReader = jobsReader;
        // The upgrade panel is shown only when the app runs in standalone mode, and this is
        // decided once at construction.
        IsUpgradePanelVisible = AppModeReader.GetAppMode() == AppRuntimeMode.Standalone;
        ActivitySummary = new BindableReactiveProperty<string>(string.Empty);

        // When several job changes arrive within 100 ms, they produce one summary refresh based on
        // the last change. The refresh runs on the dispatcher because it sets a bound property.
        jobsReader.Jobs.ObserveChanged()
            .ThrottleLast(TimeSpan.FromMilliseconds(100), timeProvidersSource.Default)
            .ObserveOn(timeProvidersSource.Dispatcher)
            .SubscribeHandled(_ => RefreshSummary(), exceptionHandler);

        // Items is a change-notifying view over _items, so every RemoveRange and InsertRange below
        // reaches the bound list.
        Items = _items.ToNotifyCollectionChanged();

        AnyActivities = new BindableReactiveProperty<bool>(false);
        HasSyncActions = new BindableReactiveProperty<bool>(false);

        // Each emitted set of sync-action rows replaces the previous set as a whole. It is handled
        // on the dispatcher because it edits the bound list.
        syncActionRowsSource.Rows
            .ObserveOn(timeProvidersSource.Dispatcher)
            .SubscribeHandled(ReplaceSyncActionRows, exceptionHandler);

        // Visible jobs are up to 10 active, the last 10 successful in reverse order, up to 10
        // paused and the last 10 failed in reverse order, so there are at most 40 rows. For
        // example, 3 active, 25 successful and 2 failed give 3 + 10 + 0 + 2 = 15 rows. The
        // comparer drops an emission whose array matches the previous one element by element, so
        // rows are not rebuilt when the visible set is unchanged.
        jobsReader.Jobs.ObserveChanged()
            .ThrottleLast(TimeSpan.FromMilliseconds(100), timeProvidersSource.Default)
            .ObserveOn(timeProvidersSource.Dispatcher)
            .Select(_ => jobsReader.ActiveJobs.Take(10)
                .Concat(jobsReader.SuccessfulJobs.TakeLast(10).Reverse())
                .Concat(jobsReader.PausedJobs.Take(10))
                .Concat(jobsReader.FailedJobs.TakeLast(10).Reverse())
                .ToArray())
            .DistinctUntilChanged(EqualityComparer<JobInfo[]>.Create(
                (cur, prev) => cur is null || prev is null || cur.SequenceEqual(prev)))
            .SubscribeOn(timeProvidersSource.Dispatcher)
            .Subscribe(elements =>
            {
                // Previous rows are disposed before they are replaced, so per-row subscriptions
                // such as download progress stop updating discarded view models.
                foreach (var oldJobActivityViewModel in _jobRows)
                {
                    oldJobActivityViewModel.Dispose();
                }

                // Each JobInfo becomes a fresh row view model through the factory, and rows are
                // never reused across rebuilds.
                _jobRows = elements
                    .Select(activityListViewModelFactory.Create)
                    .ToArray();
                ReplaceJobRows();
            });
    }

    [ObservableProperty]
    private bool _isOnline = true;

    [ObservableProperty]
    private bool _isRefreshing = false;

    [ObservableProperty]
    private bool _isUpgradePanelVisible;

    public BindableReactiveProperty<bool> AnyActivities { get; }
    public BindableReactiveProperty<string> ActivitySummary { get; }
    public BindableReactiveProperty<bool> HasSyncActions { get; }

    // Persistent job rows, rebuilt only when the visible-job set actually
    // changes (see the EqualityComparer above).
    private JobActivityViewModel[] _jobRows = Array.Empty<JobActivityViewModel>();
    public INotifyCollectionChangedSynchronizedViewList<ObservableObject> Items { get; }
    private readonly ObservableList<ObservableObject> _items = new();

    /// <summary>
    /// The count includes both sync-action rows and job rows, so the flag is true if either block
    /// has items.
    /// </summary>
    private void RefreshAnyActivities()
    {
        AnyActivities.Value = _items.Count > 0;
    }

    public SharingInvitationsListViewModel SharingInvitationsListViewModel { get; }

    /// <summary>
    /// Formats the total, completed and active job counts into the localized summary. It runs after
    /// every list replacement and on throttled job changes.
    /// </summary>
    private void RefreshSummary()
    {
        ActivitySummary.Value = string.Format(Translations.ActivitySummaryFormatString,
            _jobsReader.TotalJobCount, _jobsReader.CompletedJobCount, _jobsReader.ActiveJobs.Count);
    }

    // Sync actions always sit above the job rows. Replacing the leading block
    // keeps the rows already on screen instead of clearing and rebuilding the
    // whole list.
    private void ReplaceSyncActionRows(IReadOnlyList<BaseViewModel> rows)
    {
        if (_syncActionRowCount > 0)
        {
            _items.RemoveRange(0, _syncActionRowCount);
        }

        _items.InsertRange(0, rows);
        _syncActionRowCount = rows.Count;
        HasSyncActions.Value = rows.Count > 0;
        RefreshAnyActivities();
        RefreshSummary();
    }

    private void ReplaceJobRows()
    {
        // jobRowStart holds the number of job rows that follow the sync block. With 3 sync rows
        // and 12 items it is 9, so indices 3 to 11 are removed and the new rows are inserted at
        // index 3, leaving the sync rows in place.
        var jobRowStart = _items.Count - _syncActionRowCount;
        if (jobRowStart > 0)
        {
            _items.RemoveRange(_syncActionRowCount, jobRowStart);
        }

        _items.InsertRange(_syncActionRowCount, _jobRows.AsEnumerable());
        RefreshAnyActivities();
        RefreshSummary();
    }

    [RelayCommand]
    private async Task Refresh()
    {
        // The connectivity check is requested first. The refreshing indicator then stays on for a
        // fixed 5 seconds, whatever the check finds.
        _connectivityManager.CheckConnection();

        IsRefreshing = true;

        await Task.Delay(TimeSpan.FromSeconds(5));

        IsRefreshing = false;
    }

    [RelayCommand]
    private Task ClearActivities()
    {
        // This command removes no rows itself; rows for cleared jobs go only when the job
        // collection reports a change.
        _jobClearer.ClearFinished();
        return Task.CompletedTask;
    }

    [RelayCommand]
    private void CloudPasswordLink()
    {
        // A new dialog view is created each time, but it is always bound to the same injected view
        // model instance.
        var resetMasterKeyDialogView = new ResetMasterKeyDialogView
        {
            DataContext = _resetMasterKeyDialogViewModel,
        };

        resetMasterKeyDialogView.ShowDialog();
    }

    [RelayCommand]
    private void CloudRecoveryKeyLink()
    {
        // Same pattern as the master key dialog, but it uses the recovery key view and its
        // injected view model.
        var resetMasterKeyDialogView = new ResetRecoveryKeyDialogView
        {
            DataContext = _resetRecoveryKeyDialogViewModel,
        };

        resetMasterKeyDialogView.ShowDialog();
    }

    [RelayCommand]
    private void LearnMore()
    {
        _processStartService.StartProcess("https://support.example/hc/en-us/articles/44276649257745");
    }

    public Task Handle(ApplicationStateChanged notification, CancellationToken cancellationToken)
    {
        // Any state other than Offline counts as online.
        IsOnline = notification.NewState is not AppState.Offline;

        return Task.CompletedTask;
    }
}
