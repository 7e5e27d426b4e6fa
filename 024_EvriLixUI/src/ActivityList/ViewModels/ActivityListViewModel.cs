/*
 * Backs the activity list screen by turning the jobs reader's job store into three bound outputs:
 * a bounded, ordered list of job view models, a translated summary of total, successful and active
 * counts, and a flag for whether any rows exist. All three are driven by change notifications from
 * the reader's job collection and delivered on the dispatcher scheduler, so bound controls are
 * updated there. Commands let the user re-check connectivity, clear finished jobs, open either
 * key-reset dialog or open a help page. The MediatR notification handler keeps the online flag in
 * step with application state.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using EvriLix.Resources.LanguageTranslations;
using EvriLix.Shared.Contracts.Core;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.JobsModule;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Contracts.Sharing;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using EvriLix.UI.ActivityList.ViewModels.Jobs;
using EvriLix.UI.Contracts;
using EvriLix.UI.Core;
using EvriLix.UI.Dialogs.ViewModels;
using EvriLix.UI.Dialogs.Views;
using ObservableCollections;
using R3;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.UI.ActivityList.ViewModels
{
    public partial class ActivityListViewModel : BaseViewModel, INotificationHandler<ApplicationStateChanged>
    {
        #region UI Properties

        [ObservableProperty]
        private bool _isRefreshing;

        [ObservableProperty]
        private bool _isUpgradePanelVisible;

        public BindableReactiveProperty<bool> AnyActivities { get; }

        public BindableReactiveProperty<string> ActivitySummary { get; }

        public INotifyCollectionChangedSynchronizedViewList<JobActivityViewModel> Jobs { get; }

        [ObservableProperty]
        private bool _isOnline = true;

        public SharingInvitationsListViewModel SharingInvitationsListViewModel { get; }

        #endregion UI Properties

        #region View specific methods

        [RelayCommand]
        private async Task Refresh()
        {
            // poke the connection status
            _connectivityManager.CheckConnection();

            // The indicator stays on for a fixed five seconds, whatever the connection check does.
            IsRefreshing = true;
            await Task.Delay(TimeSpan.FromSeconds(5));
            IsRefreshing = false;
        }

        [RelayCommand]
        private Task ClearActivities()
        {
            _jobClearer.ClearFinished();
            return Task.CompletedTask;
        }

        [RelayCommand]
        private void CloudPasswordLink()
        {
            // A new dialog window is created on each call, but it always gets the same injected
            // view model instance, so any state that view model holds is shared across openings.
            var resetMasterKeyDialog = new ResetMasterKeyDialogView
            {
                DataContext = _resetMasterKeyDialogViewModel
            };
            resetMasterKeyDialog.ShowDialog();
        }

        [RelayCommand]
        private void CloudRecoveryKeyLink()
        {
            var resetRecoveryKeyDialog = new ResetRecoveryKeyDialogView
            {
                DataContext = _resetRecoveryKeyDialogViewModel
            };
            resetRecoveryKeyDialog.ShowDialog();
        }

        [RelayCommand]
        private void LearnMore()
        {
            // UseShellExecute must be true for a URL to be opened by the shell's default handler
            // rather than started as an executable path.
            Process.Start(new ProcessStartInfo("https://support.example/hc/en-us/articles/44276649257745")
            {
                UseShellExecute = true
            });
        }

        #endregion View specific methods

        #region Constructor

        private readonly ResetMasterKeyDialogViewModel _resetMasterKeyDialogViewModel;
        private readonly ResetRecoveryKeyDialogViewModel _resetRecoveryKeyDialogViewModel;
        private readonly IJobClearer _jobClearer;
        private readonly IConnectivityManager _connectivityManager;

        public ActivityListViewModel(SharingInvitationsListViewModel sharingInvitationsListViewModel, ResetMasterKeyDialogViewModel resetMasterKeyDialogViewModel, ResetRecoveryKeyDialogViewModel resetRecoveryKeyDialogViewModel, IMainThreadScheduler timeProvider, IJobsReader jobsReader, IMediator mediator, IJobClearer jobClearer, IExceptionHandler<ActivityListViewModel> exceptionHandler, IJobActivityViewModelFactory activityListViewModelFactory, IConnectivityManager connectivityManager, ISharingInvitationsService sharingInvitationsService, ITimeProvidersSource timeProvidersSource)
        {
            SharingInvitationsListViewModel = sharingInvitationsListViewModel;
            _resetMasterKeyDialogViewModel = resetMasterKeyDialogViewModel;
            _resetRecoveryKeyDialogViewModel = resetRecoveryKeyDialogViewModel;
            _jobClearer = jobClearer;
            _connectivityManager = connectivityManager;

            // This is evaluated only once, at construction, so a later change of app mode is not
            // reflected.
            IsUpgradePanelVisible = AppModeReader.GetAppMode() == AppRuntimeMode.Free;

            // The counts are read from the reader when the dispatcher runs the projection, not
            // captured with the notification. The property holds an empty string until the first
            // change arrives.
            ActivitySummary = jobsReader.Jobs.ObserveChanged().ObserveOn(timeProvidersSource.Dispatcher).Select(_ =>
            {
                var total = jobsReader.Jobs.Count;
                var success = jobsReader.SuccessfulJobs.Count;
                var active = jobsReader.ActiveJobs.Count;
                return string.Format(Translations.ActivitySummaryFormatString, total, success, active);
            }).ToBindableReactiveProperty("");

            var list = new ObservableList<JobActivityViewModel>();
            Jobs = list.ToNotifyCollectionChanged();

            // This follows the local display list, so it reflects the rows actually shown rather
            // than the store.
            AnyActivities = list.ObserveCountChanged().Select(c => c > 0).ObserveOn(timeProvidersSource.Dispatcher).ToBindableReactiveProperty();

            // Each change builds a snapshot of at most 40 jobs. It takes the first 10 running jobs
            // in store order, the last 10 pending jobs in reverse, the first 10 completed, and the
            // last 10 failed in reverse. For example, with pending jobs P1 to P15 the snapshot
            // holds P15 down to P6. A snapshot that matches the previous one element by element is
            // dropped. ThrottleLast then forwards only the latest snapshot in each 100 ms window,
            // so a burst of changes causes one rebuild.
            jobsReader.Jobs
                      .ObserveChanged()
                      .Select(_ => jobsReader.Jobs
                                             .Where(j => j.Status == JobStatus.Running)
                                             .Take(10)
                                             .Concat(jobsReader.Jobs.Where(j => j.Status == JobStatus.Pending).TakeLast(10).Reverse())
                                             .Concat(jobsReader.Jobs.Where(j => j.Status == JobStatus.Completed).Take(10))
                                             .Concat(jobsReader.Jobs.Where(j => j.Status == JobStatus.Failed).TakeLast(10).Reverse())
                                             .ToArray())
                      .DistinctUntilChanged(EqualityComparer<JobInfo[]>.Create((cur, prev) => cur == null || prev == null || cur.SequenceEqual(prev)))
                      .ThrottleLast(TimeSpan.FromMilliseconds(100))
                      .ObserveOn(timeProvidersSource.Dispatcher)
                      .SubscribeOn(timeProvidersSource.Dispatcher)
                      .Subscribe(elements =>
                      {
                          // Rows are never reused. Each rebuild disposes every current view model
                          // before creating fresh ones from the factory.
                          foreach (var element in list)
                              element.Dispose();
                          list.Clear();
                          list.AddRange(elements.Select(activityListViewModelFactory.Create));
                      });
        }

        #region INotificationHandler<ApplicationStateChanged>

        public Task Handle(ApplicationStateChanged notification, CancellationToken cancellationToken)
        {
            // Only the NoConnection state marks the view offline. Any other state sets it back to
            // online.
            IsOnline = notification.NewState != AppState.NoConnection;
            return Task.CompletedTask;
        }

        #endregion INotificationHandler<ApplicationStateChanged>
        #endregion Constructor
    }
}
