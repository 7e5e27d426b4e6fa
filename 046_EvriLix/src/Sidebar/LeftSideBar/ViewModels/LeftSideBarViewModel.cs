/*
 * Drives the left sidebar: the locker list and its selection, the aggregated sync indicator, cloud
 * quota usage with upgrade badges, and drops of locker files. State arrives from three sources:
 * event-aggregator messages handled by the HandleAsync methods, the UserUpdated and
 * UpdateAggregatedSyncStatus events subscribed in the constructor, and CollectionChanged on the
 * Lockers collection owned by the items manager. Selecting an item validates it and then publishes
 * CloseActivePopupMessage followed by OpenLockerMessage. Mount and list changes move the selection
 * back to the locker that matches the current container. Computed flags such as the badges have no
 * setters, so each input they depend on raises their change notifications explicitly.
 */
using Autofac;
using Autofac.Core;
using Caliburn.Micro;
using EvriLix.Cloud.Helpers;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.UserSession;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.LeftSideBar;
using EvriLix.Data.Client.Contracts.MenuItems;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Organization;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.OnboardingUI.Messages;
using EvriLix.Services;
using IFeatureToggleService = EvriLix.Core.Contracts.IFeatureToggleService;
using EvriLix.SystemBase.Utils;
using EvriLix.UIControls.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace EvriLix.Sidebar.LeftSideBar.ViewModels
{
    [AppScope(Scope.SingleInstance, false, AppUsing.MainApp)]
    public class LeftSideBarViewModel :
        Screen,
        IHandle<MountedLockerPathMessage>,
        IHandle<UnauthenticatedMessage>,
        IHandle<UserSettingsLoadedMessage>,
        IHandle<QuotaReceivedMessage>,
        IHandle<TrashBinSelectedMessage>,
        IHandle<UserAuthenticatedMessage>,
        IHandle<StartOnboardingMessage>
    {
        private readonly ICurrentUser _currentUser;
        private readonly IEventAggregator _eventAggregator;

        private readonly IFeatureToggleService _featureToggleService;
        private readonly ILockerInitializer _lockerInitializer;
        private readonly IMessageDialogService _messageDialogService;
        private readonly ICurrentContainer _currentContainer;
        private readonly IMounterService _mounterService;
        private readonly IMainAppLockerManager _lockerManager;
        private readonly ILinkOpener _linkOpener;
        private readonly ILockerListItemsManager _sideBarItemsManager;
        private readonly IMelranexLogger _logger;
        private readonly IOrganizationInfoGrpcService _organizationInfo;
        private readonly ITrayCloudGrpcService _trayCloudGrpcService;
        private LockerStatus _aggregatedSyncStatus;
        private string _aggregatedSyncStatusText;

        private string _usageString;
        private string _percentUsageString;
        private double _percentValue;
        private bool _isFreemiumUser;
        private bool _aggregatedStatusShown;
        private bool _resetScroll;

        public LeftSideBarViewModel(
            ICurrentUser currentUser,
            IComponentContext componentContext,
            IEventAggregator eventAggregator,
            IMessageDialogService messageDialogService,
            ICurrentContainer currentContainer,
            ILockerInitializer lockerInitializer,
            ICloudApp cloudApp,
            IMainAppLockerManager lockerManager,
            ILinkOpener linkOpener,
            Data.Client.Contracts.ILockerListItemsManager sideBarItemsManager,
            IMounterService mounterService,
            IEnumerable<ILockersSectionViewModel> lockersSectionViewModels,
            ITrayCloudGrpcService trayCloudGrpcService,
            IMelranexLogger logger,
            IOrganizationInfoGrpcService organizationInfo,
            TrashBinUI.ViewModels.TrashBinSideBarViewModel trashBinSideBarViewModel,
            IFeatureToggleService featureToggleService)
        {
            _featureToggleService = featureToggleService;
            _trayCloudGrpcService = trayCloudGrpcService;
            _logger = logger;
            _organizationInfo = organizationInfo;
            _currentUser = currentUser;
            _eventAggregator = eventAggregator;
            _messageDialogService = messageDialogService;
            _currentContainer = currentContainer;
            _messageDialogService = messageDialogService;
            _lockerInitializer = lockerInitializer;
            _lockerManager = lockerManager;
            _linkOpener = linkOpener;
            _sideBarItemsManager = sideBarItemsManager;
            _mounterService = mounterService;

            // The lambda discards the task returned by UpdateUser, so the organization refresh
            // runs without being awaited.
            _currentUser.UserUpdated += (s, e) => UpdateUser();
            // The event's bool argument reaches AggregatedSyncStatusChange as isSyncRunning.
            cloudApp.UpdateAggregatedSyncStatus += AggregatedSyncStatusChange;
            // Lockers returns the items manager's collection, so this handler also fires for
            // changes made through the manager.
            Lockers.CollectionChanged += OnLockerListUpdated;

            SetupLockerSections(lockersSectionViewModels);

            // Resolving IEnumerable from the container yields every registered
            // ILeftSideBarMenuItemViewModel.
            ContextMenuItems.AddRange(componentContext.Resolve<IEnumerable<ILeftSideBarMenuItemViewModel>>());

            TrashBinSideBarViewModel = trashBinSideBarViewModel;
            // Started in the background without being awaited. A change notification for
            // ShouldShowTrashBin is raised once this completes.
            TaskRunner.Run(SetTrashBinVisibility);
        }

        public BindableCollection<ILeftSideBarMenuItemViewModel> ContextMenuItems { get; } = new BindableCollection<ILeftSideBarMenuItemViewModel>();

        public BindableCollection<ILockersSectionViewModel> Sections { get; } =
            new BindableCollection<ILockersSectionViewModel>();

        public OrganizationInfo OrganizationInfo { get; private set; }

        /// <summary>
        /// A null OrganizationInfo makes both comparisons false, so a user without an organization
        /// is never treated as an administrator.
        /// </summary>
        public bool IsUserOrganizationAdministrator =>
            OrganizationInfo?.Role == Data.Enums.AclEnum.Admin ||
            OrganizationInfo?.Role == Data.Enums.AclEnum.Root;

        public LockerStatus AggregatedSyncStatus
        {
            get => _aggregatedSyncStatus;
            set => Set(ref _aggregatedSyncStatus, value);
        }

        public string AggregatedSyncStatusText
        {
            get => _aggregatedSyncStatusText;
            set => Set(ref _aggregatedSyncStatusText, value);
        }

        public bool AggregatedStatusShown
        {
            get => _aggregatedStatusShown;
            set => Set(ref _aggregatedStatusShown, value);
        }

        public BindableCollection<ILockerListItemViewModel> Lockers => _sideBarItemsManager.Items;

        /// <summary>
        /// Statuses for which the aggregated indicator stays hidden, even when a cloud locker
        /// exists.
        /// </summary>
        private static readonly LockerStatus[] HiddenStatuses =
               {
                    LockerStatus.None,
                    LockerStatus.Synced,
                    LockerStatus.Disconnected
               };

        private ILockerListItemViewModel _selectedItem;

        public ILockerListItemViewModel SelectedItem
        {
            get => _selectedItem;
            // The setter does not store the value itself. It starts HandleSelectedItem, which may
            // accept, reject or clear the selection, and does not wait for the returned task.
            set => HandleSelectedItem(_selectedItem, value);
        }

        public TrashBinUI.ViewModels.TrashBinSideBarViewModel TrashBinSideBarViewModel { get; }

        /// <summary>
        /// Plain auto-property with no notification of its own; SetTrashBinVisibility raises the
        /// change by hand after assigning it.
        /// </summary>
        public bool ShouldShowTrashBin { get; set; }

        public string UsageString
        {
            get => _usageString;
            set => Set(ref _usageString, value);
        }

        public string PercentUsageString
        {
            get => _percentUsageString;
            set => Set(ref _percentUsageString, value);
        }

        public double PercentValue
        {
            get => _percentValue;
            set
            {
                // The badge and full flags are computed from PercentValue, so each setter call
                // re-notifies them even when Set found no change.
                Set(ref _percentValue, value);
                NotifyOfPropertyChange(nameof(UpgradeBadgeVisible));
                NotifyOfPropertyChange(nameof(UpgradeBadgeVisibleB2B));
                NotifyOfPropertyChange(nameof(IsCloudFull));
            }
        }

        /// <summary>
        /// At 95 percent or more the cloud counts as full. Badges start at 85 percent, so a value
        /// of 90 shows a badge without the full state.
        /// </summary>
        public bool IsCloudFull => PercentValue >= 95;

        public bool IsFreemiumUser
        {
            get => _isFreemiumUser;
            set
            {
                Set(ref _isFreemiumUser, value);
                NotifyOfPropertyChange(nameof(UpgradeBadgeVisible));
            }
        }

        public bool ResetScroll
        {
            get => _resetScroll;
            set => Set(ref _resetScroll, value);
        }

        private void CheckUserRole()
        {
            // Called on activation and on UserAuthenticatedMessage; the IsFreemiumUser setter then
            // refreshes UpgradeBadgeVisible.
            IsFreemiumUser = _currentUser.User.UserPlan.IsFreemium();
        }

        private void UserLoggedOut()
        {
            _sideBarItemsManager.ClearState();

            // After the list state is cleared, the administrator flag is re-notified so bound
            // controls query it again.
            NotifyOfPropertyChange(nameof(IsUserOrganizationAdministrator));
        }

        private async Task SetTrashBinVisibility()
        {
            // Until this completes, ShouldShowTrashBin holds its default value of false.
            ShouldShowTrashBin = await _featureToggleService.IsTrashBinEnabled();
            NotifyOfPropertyChange(nameof(ShouldShowTrashBin));
        }

        private bool StorageTresholdReached => PercentValue >= 85.0;

        public bool UpgradeBadgeVisible
        {
            // && binds tighter than ||. The badge shows for any freemium user, or for a user with
            // no organization at 85 percent usage or more. Example: PercentValue 90 with no
            // organization gives true; with an organization and no freemium plan it gives false
            // here and true for UpgradeBadgeVisibleB2B.
            get => StorageTresholdReached && OrganizationInfo == null ||
                IsFreemiumUser;
        }

        public bool UpgradeBadgeVisibleB2B
        {
            // Organization members get this badge once usage reaches 85 percent, whatever
            // IsFreemiumUser is.
            get => StorageTresholdReached && OrganizationInfo != null;
        }

        public void UpgradePlan()
        {
            // Freemium users and other non-business users are sent to different upgrade pages.
            if (IsFreemiumUser)
            {
                _linkOpener.ShowFreemiumUpgradePage();
            }
            else
            {
                _linkOpener.ShowPremiumUpgradePage();
            }
        }

        public void UpgradePlanBusiness()
        {
            // B2B
            _linkOpener.ShowBusinessUpgradePage();
        }

        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            CheckUserRole();

            // These strings show the Loading text until a QuotaReceivedMessage with a non-null
            // quota overwrites them.
            UsageString = Strings.Loading;
            PercentUsageString = Strings.Loading;

            // The quota values shown in the sidebar are set only in the QuotaReceivedMessage
            // handler, not here.
            _trayCloudGrpcService.InitializeGetQuota();

            return base.OnActivateAsync(cancellationToken);
        }

        public Task HandleAsync(UserSettingsLoadedMessage message, CancellationToken cancellationToken) => SetOrganizationInfo();

        private async Task SetOrganizationInfo()
        {
            // OrganizationInfo has a private setter with no notification, so the three flags that
            // depend on it are notified explicitly after the await.
            OrganizationInfo = await _organizationInfo.GetOrganizationInfo();

            NotifyOfPropertyChange(nameof(IsUserOrganizationAdministrator));
            NotifyOfPropertyChange(nameof(UpgradeBadgeVisible));
            NotifyOfPropertyChange(nameof(UpgradeBadgeVisibleB2B));
        }

        private void AggregatedSyncStatusChange(object sender, bool isSyncRunning = false)
        {
            // With no lockers loaded, the event is ignored and the previous status stays.
            if (_lockerManager.Lockers == null)
            {
                return;
            }

            try
            {
                var (status, text) =
                    AggregatedStatusHelper.GetAggregatedSyncStatus(_lockerManager.Lockers);

                // While a sync runs, the status is forced to Syncing. The text is Syncing only
                // when the helper itself returned Syncing, and CheckingFiles for any other status.
                // Example: the helper returns Synced with isSyncRunning true, which gives status
                // Syncing with the CheckingFiles text.
                if (isSyncRunning)
                {
                    text = status == LockerStatus.Syncing
                        ? Strings.Syncing
                        : Strings.CheckingFiles;

                    status = LockerStatus.Syncing;
                }

                AggregatedSyncStatus = status;
                AggregatedSyncStatusText = text;
                // The indicator appears only when the status is outside HiddenStatuses and at
                // least one sidebar item holds a cloud locker. With only local lockers it stays
                // hidden, even while syncing.
                AggregatedStatusShown = !IsHiddenStatus(status) &&
                                        Lockers.Any(r => r.Value.IsCloudLocker());
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so they never reach whoever raised
                // UpdateAggregatedSyncStatus.
                _logger.Error("Failed changing aggregated sync status", e);
            }
        }

        private bool IsHiddenStatus(LockerStatus status) => HiddenStatuses.Contains(status);

        private async Task HandleSelectedItem(ILockerListItemViewModel oldValue, ILockerListItemViewModel newValue)
        {
            void SetSelected(ILockerListItemViewModel value)
            {
                // Setting null first makes the second Set see a different value and raise
                // PropertyChanged. The view is then refreshed even when the value equals the
                // current field, as happens when the previous item is restored.
                Set(ref _selectedItem, null, nameof(SelectedItem));
                Set(ref _selectedItem, value, nameof(SelectedItem));
            }

            void SetOld() => SetSelected(oldValue);

            // A null request clears the selection without validation or messages; the
            // TrashBinSelectedMessage handler uses this path.
            if (newValue == null)
            {
                SetSelected(newValue);

                return;
            }

            // Reselecting the current item does nothing, so no second OpenLockerMessage is
            // published.
            if (SelectedItem == newValue)
            {
                return;
            }

            SetSelected(newValue);

            // The new item appears selected before validation. If ValidateSelection returns false,
            // the previous item is restored through the current thread's dispatcher queue instead
            // of inline.
            if (!await SelectedItem.ValidateSelection())
            {
                await Dispatcher.CurrentDispatcher.BeginInvoke(new Action(SetOld));

                return;
            }

            _logger.Info($"Changing the selected locker to `{newValue.Value.LockerId}`");

            // The popup close is published and awaited before OpenLockerMessage, and both go out
            // on the UI thread.
            await _eventAggregator.PublishOnUIThreadAsync(new CloseActivePopupMessage());

            await _eventAggregator.PublishOnUIThreadAsync(
                new OpenLockerMessage(LockerSource.SidebarSelection, newValue.Value, false));
        }

        public void OpenAdminPanel()
        {
            _linkOpener.ShowAdminPanel();
        }

        private void SetSelectedItemToCurrentContainerValue()
        {
            ILockerListItemViewModel itemToSelect = null;

            // With no current container, or when no accessible locker has a path equal to it
            // ignoring case, the selection is cleared to null.
            if (_currentContainer?.HasValue == true)
            {
                itemToSelect =
                    Lockers.FirstOrDefault(r => r.Value.Path.EqualsIgnoringCase(_currentContainer.Value.Path) && !r.Value.IsNotAccessible);
            }

            // This goes through the SelectedItem setter, so a match is validated and opened
            // through HandleSelectedItem unless it is already selected.
            SelectedItem = itemToSelect;
        }

        public void ContainerDraggedOver(object dropTarget, DragEventArgs e)
        {
            ContainerSetDropTarget(e);
        }

        public void ContainerDragEnter(object dropTarget, DragEventArgs e)
        {
            ContainerSetDropTarget(e);
        }

        private void ContainerSetDropTarget(DragEventArgs e)
        {
            // Drag feedback allows Copy only when the drop holds at least one locker file, and the
            // event is always marked handled.
            e.Effects = IsValidContainerDropTarget(e)
                ? DragDropEffects.Copy
                : DragDropEffects.None;
            e.Handled = true;
        }

        public async Task ContainerDropped(object dropTarget, DragEventArgs e)
        {
            if (IsValidContainerDropTarget(e) == false)
            {
                // On an invalid drop only the effect is reset; Handled is not set, unlike on the
                // valid path.
                e.Effects = DragDropEffects.None;

                return;
            }

            e.Effects = DragDropEffects.Copy;
            e.Handled = true;

            try
            {
                // Non-locker paths are removed from the dropped list before counting.
                var lockers = (e.Data.GetData(DataFormats.FileDrop) as string[])
                    ?.Where(p => p.IsLocker()).ToList();

                if (lockers == null || lockers.Count < 1)
                {
                    e.Effects = DragDropEffects.None;

                    return;
                }

                if (lockers.Count == 1)
                {
                    // A single locker is opened directly, without the mountability check used for
                    // multiple drops.
                    _lockerInitializer.OpenLocker(lockers[0], LockerSource.Drop);

                    return;
                }

                // For several lockers, all but the last are checked one at a time and only the
                // last is opened. Example: for dropped lockers A, B and C, A and B go to
                // AddNewLockerToLockers and C is opened.
                for (int i = 0; i < lockers.Count - 1; i++)
                {
                    await AddNewLockerToLockers(lockers[i]);
                }

                _lockerInitializer.OpenLocker(lockers.Last(), LockerSource.Drop);
            }
            catch (Exception exception)
            {
                _logger.Error("Failed to drag and drop items: ", exception);

                // A thrown failure is logged and shown with its exception message, and lockers
                // after it in the loop are not processed.
                _messageDialogService.ShowErrorMessage(
                    string.Format(Strings.FailedDragAndDrop, exception.Message));
            }
        }

        private async Task AddNewLockerToLockers(string path)
        {
            // An unmountable path produces a warning with the service's error text and returns
            // normally, so the caller's loop continues.
            var result = await _mounterService.IsLockerMountable(path);

            if (!result.Success)
            {
                _messageDialogService.ShowWarningMessage(result.Error, Strings.EvriLixTitle);

                return;
            }

            Locker locker = (await _mounterService.GetLockerFromPath(path)).Locker;
        }

        private bool IsValidContainerDropTarget(DragEventArgs e)
        {
            // Valid only when the drop carries file paths as a string array, the array is not
            // empty and at least one path is a locker. A mix of lockers and other files still
            // qualifies.
            if (e.Data.GetDataPresent(DataFormats.FileDrop) == false ||
                e.Data.GetData(DataFormats.FileDrop) is not string[] files)
            {
                return false;
            }

            if (files.Length < 1)
            {
                return false;
            }

            return files.Any(p => p.IsLocker());
        }

        public async Task UpdateUser()
        {
            await SetOrganizationInfo();

            // Called through the UserUpdated subscription; after the organization reload,
            // AggregatedStatusShown is re-notified so views read it again.
            NotifyOfPropertyChange(nameof(AggregatedStatusShown));
        }

        public Task HandleAsync(MountedLockerPathMessage message, CancellationToken cancellationToken)
        {
            // A mount report lines the sidebar selection up with the current container.
            SetSelectedItemToCurrentContainerValue();

            return Task.CompletedTask;
        }

        private void OnLockerListUpdated(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // This only fills an empty selection; an existing selection is kept when the list
            // changes.
            if (SelectedItem == null && Lockers.Count != 0)
            {
                SetSelectedItemToCurrentContainerValue();
            }
        }

        public Task HandleAsync(UnauthenticatedMessage message, CancellationToken cancellationToken)
        {
            UserLoggedOut();
            // Logout also clears the freemium flag, which removes the freemium part of
            // UpgradeBadgeVisible.
            IsFreemiumUser = false;

            return Task.CompletedTask;
        }

        private void SetupLockerSections(IEnumerable<ILockersSectionViewModel> lockersSectionViewModels)
        {
            // Sections are shown in ascending OrderNo. ConductWith ties each section's activation,
            // deactivation and closing to this screen, and the cast requires each section to
            // derive from Screen.
            Sections.AddRange(lockersSectionViewModels.OrderBy(s => s.OrderNo));

            foreach (var lockersSectionViewModel in Sections)
            {
                ((Screen)lockersSectionViewModel).ConductWith(this);
            }
        }

        public Task HandleAsync(QuotaReceivedMessage message, CancellationToken cancellationToken)
        {
            if (message.UserQuota == null)
            {
                // A message without quota keeps the earlier or Loading values.
                return Task.CompletedTask;
            }

            UsageString = $"{message.UserQuota.Used.CloudQuotaFormatBytes()} / {message.UserQuota.Total.CloudQuotaFormatBytes()}";
            // PercentValue is assigned before PercentUsageString is formatted, so the text and the
            // badge flags use the new percentage.
            PercentValue = message.UserQuota.Used.CloudQuotaGetPercentage(message.UserQuota.Total);
            PercentUsageString = string.Format(Strings.CloudUsage, PercentValue);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Passing null clears the sidebar selection when the trash bin is selected.
        /// </summary>
        public Task HandleAsync(TrashBinSelectedMessage message, CancellationToken cancellationToken) =>
            HandleSelectedItem(_selectedItem, null);

        public Task HandleAsync(UserAuthenticatedMessage message, CancellationToken cancellationToken)
        {
            CheckUserRole();

            return Task.CompletedTask;
        }

        public Task HandleAsync(StartOnboardingMessage message, CancellationToken cancellationToken)
        {
            ResetScroll = false;

            // Setting false and then true makes the setter raise a change to true even when
            // ResetScroll was already true, so the view sees a reset on each onboarding start.
            ResetScroll = true;

            return Task.CompletedTask;
        }
    }
}
