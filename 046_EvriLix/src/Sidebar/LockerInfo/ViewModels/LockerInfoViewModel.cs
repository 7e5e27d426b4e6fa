/*
 * Backs the right sidebar panel for the locker being viewed: name, size text, location, sync
 * status, outdated state, checksum-fix progress and share badges. It reacts to event aggregator
 * messages and to the locker manager's LockerUpdated event, and it looks up the locker from the
 * current container's path on each use instead of caching it. Computed properties such as Icon and
 * IsDetailsVisible raise no change notices of their own, so each handler raises them after
 * changing the values they read. The share feature flag is fetched on activation, and share badges
 * load only after it is enabled.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using Caliburn.Micro;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.Share;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Topics.FileSystem.Cloud;
using EvriLix.Core.Topics.LockerShare;
using EvriLix.Data;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Config;
using EvriLix.Data.Contracts;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.FileExplorer.Messages;
using EvriLix.Logging.Interfaces;
using EvriLix.Properties;
using EvriLix.Sidebar.Messages;
using EvriLix.Sidebar.SideBarShared.Enums;
using EvriLix.Sidebar.SideBarShared.ViewModels;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Extensions;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Sidebar.LockerInfo.ViewModels
{
    [AppScope(Scope.Singleton, usedBy: AppUsing.Window)]
    public class LockerInfoViewModel : RightSideBarBaseViewModel,
        IHandle<LockerInfoMessage>, IHandle<ParentContainerCollapsedMessage>,
        IHandle<MountedLockerPathMessage>, IHandle<LockerItemUpdatedMessage>,
        IHandle<LockerFixStartedMessage>, IHandle<LockerFixFinishedMessage>
    {
        /// <summary>
        /// When there are more shares than fit, the tray holds MAX_BADGES + 1 badges and the last
        /// one shows how many are left (see PopulateBadges).
        /// </summary>
        const int MAX_BADGES = 4; // number of maximum badges displaying in the tray

        private readonly IEventAggregator _eventAggregator;
        private readonly ICurrentContainer _currentContainer;
        private readonly ILockerAccessService _lockerAccessService;
        private readonly IFeatureToggleService _featureToggleService;
        private readonly IMainAppLockerManager _lockerManager;
        private readonly IShareStatusTrayGrpcService _shareStatusTrayGrpcService;
        private readonly ICloudLockerEventsService _cloudLockerEventsService;
        private readonly ILockerShareEventsService _lockerShareEventsService;
        private readonly IUserSettingsManager _userSettingsManager;
        private bool _isCloudLockerShareEnabled;
        private bool _parentCollapsed;
        private bool _isCloudLocker;
        private string _lockerName;
        private string _subText;
        private string _sharesCount;
        private string _location;
        private string _lockerContainer;
        private bool _isLoading;
        private bool _isLockerOutdated;
        private LockerStatus _syncStatus;

        // This collection ONLY contains the shares that appear as badges in the info tray
        // It does not contain ALL shares.
        public BindableCollection<ShareBadgeViewModel> Shares { get; } = new BindableCollection<ShareBadgeViewModel>();
        public override InfoTypeStatusEnum InfoType => InfoTypeStatusEnum.Locker;
        public override FileStatus FileStatus => SyncStatus.ToFileStatus();
        public override ImageSource Icon => ResolveIcon();
        private readonly ILockerChecksumFixManager _lockerChecksumFixManager;
        private readonly IMelranexLogger _logger;

        /// <summary>
        /// Looked up on every read, so it follows container switches; it is null (the default) when
        /// no container is set.
        /// </summary>
        private Locker _currentLocker => _currentContainer.HasValue
            ? _lockerManager.FindLocker(_currentContainer.Value?.Path)
            : default;

        public LockerInfoViewModel(
            IEventAggregator eventAggregator, ICurrentContainer currentContainer, IWindowManager windowManager,
            ITrayCloudGrpcService trayCloudGrpcService, IConnectivityClient connectivityClient,
            IMessageDialogService messageDialogService, ILockerAccessService lockerAccessService,
            IFeatureToggleService featureToggleService, IMainAppLockerManager lockerManager,
            IShareStatusTrayGrpcService shareStatusTrayGrpcService, ICloudLockerEventsService cloudLockerEventsService,
            ILockerShareEventsService lockerShareEventsService, IUserSettingsManager userSettingsManager,
            ILockerChecksumFixManager lockerChecksumFixManager, IMelranexLogger logger
        ) : base(windowManager, connectivityClient, messageDialogService, trayCloudGrpcService)
        {
            _lockerChecksumFixManager = lockerChecksumFixManager;
            _userSettingsManager = userSettingsManager;
            _eventAggregator = eventAggregator;
            _currentContainer = currentContainer;
            _lockerAccessService = lockerAccessService;
            _featureToggleService = featureToggleService;
            _lockerManager = lockerManager;
            _shareStatusTrayGrpcService = shareStatusTrayGrpcService;
            _cloudLockerEventsService = cloudLockerEventsService;
            _lockerShareEventsService = lockerShareEventsService;
            _lockerManager.LockerUpdated += OnLockerSyncStatusChanged;
            _logger = logger;
        }

        public bool IsCloudLockerShareEnabled
        {
            get => _isCloudLockerShareEnabled;
            set => Set(ref _isCloudLockerShareEnabled, value);
        }

        public bool ParentCollapsed
        {
            get => _parentCollapsed;
            set => Set(ref _parentCollapsed, value);
        }

        public bool IsCloudLocker
        {
            get => _isCloudLocker;
            set => Set(ref _isCloudLocker, value);
        }

        public string LockerName
        {
            get => _lockerName;
            set => Set(ref _lockerName, value);
        }

        public string SubText
        {
            get => _subText;
            set => Set(ref _subText, value);
        }

        public string SharesCount
        {
            get => _sharesCount;
            set => Set(ref _sharesCount, value);
        }

        public string Location
        {
            get => _location;
            set => Set(ref _location, value);
        }

        public string LockerContainer
        {
            get => _lockerContainer;
            set => Set(ref _lockerContainer, value);
        }

        public bool IsLoading
        {
            get => _isLoading;
            set => Set(ref _isLoading, value);
        }

        public bool IsLockerOutdated
        {
            get => _isLockerOutdated;
            set => Set(ref _isLockerOutdated, value);
        }

        public LockerStatus SyncStatus
        {
            get => _syncStatus;
            set => Set(ref _syncStatus, value);
        }

        /// <summary>
        /// True only when the status counts as locally synced and the locker's saved settings do
        /// not offload new files; MakeLocal and Offload write that setting.
        /// </summary>
        public bool IsLocalSynced => SyncStatus.IsLocalSynced()
                                     && !_userSettingsManager.GetLockerSettings(_currentLocker.LockerId)
                                         .OffloadNewFiles;

        public bool IsOffloaded => SyncStatus.IsOffloaded();

        /// <summary>
        /// Shown only for cloud lockers whose status is in the ShownLockerStatusInInfoPanel set and
        /// that are not outdated.
        /// </summary>
        public bool IsStatusSwitchShown =>
            IsCloudLocker
            && Constants.ShownLockerStatusInInfoPanel.Contains(SyncStatus)
            && !IsLockerOutdated;

        /// <summary>
        /// Local lockers show details unless they are outdated; cloud lockers also need the cloud
        /// share feature to be enabled.
        /// </summary>
        public bool IsDetailsVisible => (!IsCloudLocker || IsCloudLockerShareEnabled) && !IsLockerOutdated;

        /// <summary>
        /// Being outdated outranks the locker kind, so an outdated locker gets the inactive icon
        /// before the local or cloud check is made.
        /// </summary>
        private ImageSource ResolveIcon()
        {
            if (IsLockerOutdated)
            {
                return Properties.Resources.CloudLockerInactiveLarge.ToImageSource();
            }

            if (!IsCloudLocker)
                return Properties.Resources.LocalLocker2.ToImageSource();

            return Properties.Resources.CloudLocker2.ToImageSource();
        }

        public Task HandleAsync(LockerInfoMessage message, CancellationToken cancellationToken)
        {
            LockerName = message.LockerName;
            IsCloudLocker = message.IsCloudLocker;
            // The prefix depends on cloud or local; a size of 0 bytes adds nothing, and any other
            // size is appended as formatted bytes.
            SubText = (IsCloudLocker ? Properties.Resources.CloudLockerSidebarPrefix : Properties.Resources.LocalLockerSiderbarPrefix)
                      + (message.LockerSizeBytes == 0 ? Strings.Empty : message.LockerSizeBytes.FormatBytes());

            // Cloud lockers have no location; local lockers use the directory that holds the
            // locker path.
            Location = IsCloudLocker ? string.Empty : IO.GetDirectoryName(message.Path);

            // Example: Location "C:\Data\Work" splits into C:, Data and Work, so LockerContainer
            // is "Work"; "C:\" gives only "C:", fewer than two parts, so the whole "C:\" is kept.
            var locParts = Location.Split(System.IO.Path.DirectorySeparatorChar).Where(s => !string.IsNullOrEmpty(s)).ToList();
            LockerContainer = locParts.Count < 2 ? Location : locParts.Last();

            // SyncStatus comes from the locker manager's locker, not from the message; with no
            // current locker it becomes the enum default.
            SyncStatus = MapLockerStatus(_currentLocker?.SyncStatus);

            // Only cloud lockers can be outdated, and a missing locker never is.
            IsLockerOutdated = _currentLocker is not null
                               && _currentLocker.IsCloudLocker()
                               && !_currentLocker.HasNewestContainerVersion();

            SetIsLoading();

            // These computed properties read the values set above and raise no notices themselves,
            // so they are raised here for the view.
            NotifyOfPropertyChange(nameof(Icon));
            NotifyOfPropertyChange(nameof(IsLocalSynced));
            NotifyOfPropertyChange(nameof(IsOffloaded));
            NotifyOfPropertyChange(nameof(IsStatusSwitchShown));
            NotifyOfPropertyChange(nameof(IsDetailsVisible));

            return Task.CompletedTask;
        }

        public Task HandleAsync(ParentContainerCollapsedMessage message, CancellationToken cancellationToken)
        {
            ParentCollapsed = message.Collapsed;

            return Task.CompletedTask;
        }

        public async Task ShowInExplorer()
        {
            await _eventAggregator.PublishOnUIThreadAsync(new ShowInExplorerMessage(Location));
        }

        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // The toggle is fetched in the background without waiting, so activation goes on while
            // IsCloudLockerShareEnabled still holds its old value, false at first.
            TaskRunner.Run(FetchCloudShareFeatureToggle, CancellationToken.None);

            return base.OnActivateAsync(cancellationToken);
        }

        private async Task RefreshShares(Guid lockerId)
        {
            // Share data is skipped while the feature is off or no container is open.
            if (!IsCloudLockerShareEnabled || !_currentContainer.HasValue)
            {
                return;
            }

            // A container path that matches no locker counts as a different locker.
            if (_currentLocker?.LockerId != lockerId)
            {
                // The event we received is for a different locker than the one we're currently looking at
                return;
            }

            // The shares returned might be more than the ones we show here - those will just get hidden
            try
            {
                // Only a successful result with a non-null array reaches PopulateBadges; a failure
                // or a logged exception leaves the current badges unchanged.
                var result = await _shareStatusTrayGrpcService.GetShareList(_currentLocker.LockerId);
                if (result.Success)
                {
                    var shares = result.Value;
                    if (shares != null)
                    {
                        PopulateBadges(shares, shares.Length, false);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error("Failed to populate share info.", e);
            }
        }

        /// <summary>
        /// Rebuilds Shares from the share list. Up to MAX_BADGES + 1 non-null entries each get a
        /// badge with the receiver's first two letters in upper case; each later entry sets the
        /// last badge's text to "+" plus total minus MAX_BADGES. Example with 7 shares: five badges
        /// are added, then the sixth and seventh entries both set the fifth badge to "+3". The
        /// colour index is the entry's array position when isAddingNew is false, and total - 1
        /// otherwise.
        /// </summary>
        private void PopulateBadges(SharableItemData[] emails, int total, bool isAddingNew)
        {
            // Keeps the old badges only when the count and every receiver's initials are unchanged.
            if (Shares.Count == total
                && Shares.Select(s => s.BadgeText).SequenceEqual(emails.Where(e => e != null).Select(e => string.Concat(e.ShareReceiver.ToUpper().Take(2)))))
            {
                // no need to repopulate stuff if there hasn't been a change
                return;
            }

            // Once total is above MAX_BADGES + 1, Shares.Count can never equal total, so the list
            // is rebuilt on every call.
            Shares.Clear();
            for (var i = 0; i < emails.Length; i++)
            {
                if (emails[i] == null)
                {
                    continue;
                }

                if (Shares.Count > MAX_BADGES)
                {
                    // additional badge would be waaay too small so we display a badge with number of remaining shares
                    Shares[MAX_BADGES].BadgeText = $"+{total - MAX_BADGES}";
                }
                else
                {
                    var badgeCount = isAddingNew ? total - 1 : i;
                    var initials = string.Concat(emails[i].ShareReceiver.ToUpper().Take(2));
                    Shares.Add(new ShareBadgeViewModel(initials, badgeCount));
                }
            }

            // The text uses total, not the badge count; a single badge reads as only you, and with
            // no badges SharesCount keeps its previous value.
            if (Shares.Count > 1)
            {
                SharesCount = string.Format(Strings.XPeople, total);
            }
            else if (Shares.Count == 1)
            {
                SharesCount = Strings.OnlyYou;
            }
        }

        private void OnLockerSyncStatusChanged(object sender, Locker e)
        {
            // The event is ignored when no locker is current (the null result falls through to
            // true) or when its path differs, ignoring case, from the current locker's path.
            if (!_currentLocker?.Path.EqualsIgnoringCase(e.Path) ?? true)
            {
                return;
            }

            // Icon and IsDetailsVisible do not depend on SyncStatus, so only the status-based
            // properties are raised below.
            SyncStatus = MapLockerStatus(e.SyncStatus);

            NotifyOfPropertyChange(nameof(IsLocalSynced));
            NotifyOfPropertyChange(nameof(IsOffloaded));
            NotifyOfPropertyChange(nameof(IsStatusSwitchShown));
        }

        /// <summary>
        /// Hides the base MakeLocal with a parameterless version tied to the current locker; after
        /// the base call it stores OffloadNewFiles = false, which IsLocalSynced reads, and then
        /// tells the cloud locker events service.
        /// </summary>
        public new async Task MakeLocal()
        {
            await base.MakeLocal(_currentLocker);
            _userSettingsManager.SetLockerSettings(_currentLocker.LockerId,
                new LockerSettings {OffloadNewFiles = false});
            _cloudLockerEventsService.ChangeSyncSettingsToCloudAndLocally();
        }

        /// <summary>
        /// Mirror of MakeLocal: storing OffloadNewFiles = true makes IsLocalSynced false even if
        /// the status still counts as locally synced.
        /// </summary>
        public new async Task Offload()
        {
            await base.Offload(_currentLocker);
            _userSettingsManager.SetLockerSettings(_currentLocker.LockerId,
                new LockerSettings {OffloadNewFiles = true});
            _cloudLockerEventsService.ChangeSyncSettingsToCloudOnly();
        }

        public void ManageAccess()
        {
            // Does nothing while the cloud share feature is off.
            if (IsCloudLockerShareEnabled)
            {
                // show ManageAccess on the sidebar panel
                _lockerShareEventsService.ManageShareFromPreviewPanel();

                // show ManageAccess panel on the fileviewer/main window
                _lockerAccessService.ManageAccess(_currentLocker);
            }
        }

        private LockerStatus MapLockerStatus(LockerStatus? lockerStatus)
        {
            // A null status, as when no locker is current, becomes the enum's default value.
            return lockerStatus.GetValueOrDefault();
        }

        private async Task FetchCloudShareFeatureToggle()
        {
            // Set from a background task (see OnActivateAsync); IsDetailsVisible depends on this
            // flag, so it is raised as well.
            IsCloudLockerShareEnabled = await _featureToggleService.IsCloudShareEnabled();
            NotifyOfPropertyChange(nameof(IsDetailsVisible));
        }

        private void SetIsLoading()
        {
            // True only when a locker is current and the checksum fix manager reports it as being
            // fixed; the fix-started and fix-finished messages both re-check this rather than
            // reading their content.
            IsLoading = _currentLocker != null && _lockerChecksumFixManager.IsLockerBeingFixed(_currentLocker.LockerId);
        }

        public Task HandleAsync(LockerFixStartedMessage message, CancellationToken cancellationToken)
        {
            SetIsLoading();
            return Task.CompletedTask;
        }

        public Task HandleAsync(LockerFixFinishedMessage message, CancellationToken cancellationToken)
        {
            SetIsLoading();
            return Task.CompletedTask;
        }

        public Task HandleAsync(MountedLockerPathMessage message, CancellationToken cancellationToken)
        {
            // The message carries no locker when the mounted container's path matches none.
            return message.Locker == null ? Task.CompletedTask : RefreshShares(message.Locker.LockerId);
        }

        public Task HandleAsync(LockerItemUpdatedMessage message, CancellationToken cancellationToken)
        {
            // RefreshShares drops the update unless its LockerId matches the current locker's.
            return RefreshShares(message.LockerId);
        }
    }

    /// <summary>
    /// A badge in the share tray: a short text and a brush picked from its index when it is built.
    /// </summary>
    public class ShareBadgeViewModel : Screen
    {
        private string _badgeText;
        private Brush _badgeColour;

        public string BadgeText
        {
            get => _badgeText;
            set => Set(ref _badgeText, value);
        }

        public Brush BadgeColour
        {
            get => _badgeColour;
            set => Set(ref _badgeColour, value);
        }

        /// <summary>
        /// userEmail receives the two-letter initials built in PopulateBadges; badgeCount only
        /// selects the colour.
        /// </summary>
        public ShareBadgeViewModel(string userEmail, int badgeCount)
        {
            BadgeText = userEmail;
            GenerateColour(badgeCount);
        }

        private void GenerateColour(int badgeCount)
        {
            // Indexes 0 to 3 each get their own colour; every other value, including a negative
            // one, uses the default colour.
            switch (badgeCount)
            {
                case 0:
                    BadgeColour = new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString("#36cf8c"));
                    break;
                case 1:
                    BadgeColour = new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString("#ab51ce"));
                    break;
                case 2:
                    BadgeColour = new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString("#ffc142"));
                    break;
                case 3:
                    BadgeColour = new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString("#37b8ff"));
                    break;
                default:
                    BadgeColour = new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString("#f45341"));
                    break;
            }
        }
    }
}
