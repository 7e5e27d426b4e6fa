/*
 * Drives the system-tray side of the app. It builds the tray menu model, tracks aggregated sync
 * status, and opens the main app or a locker on request. MediatR notifications about lockers, sync
 * status, authentication, quota, the master password and the keychain each push a menu rebuild
 * onto a LastTaskRunner instead of rebuilding on the publisher's call. A rebuild fills _info, then
 * publishes it to _publishedInfo, which GetMenuInfo returns, and raises SyncStatusUpdated along
 * the way. The constructor starts background setup, optional log cleanup and analytics; Initialize
 * must be called before Dispose does any teardown.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Melranex.Communication.Ipc.Annotations;
using Melranex.SecureData;
using EvriLix.Cloud.Helpers;
using EvriLix.Cloud.Queue.Interfaces;
using EvriLix.Core;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Moose;
using EvriLix.Core.Comparators;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.Cloud;
using EvriLix.Core.Contracts.FileSystem;
using EvriLix.Core.Enums;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.gRPC;
using EvriLix.Core.Helpers;
using EvriLix.Core.Models;
using EvriLix.Core.Settings;
using EvriLix.Core.TaskRunner;
using EvriLix.Core.UserSession;
using EvriLix.Data.Contracts;
using EvriLix.Data.Contracts.Auth;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Tray.Contracts.Cleanup;
using EvriLix.Data.Tray.Contracts.Communication;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data.Tray.Events;
using EvriLix.Data.Tray.Events.Lockers;
using EvriLix.Data.Tray.MediatorMessages;
using EvriLix.Logging;
using EvriLix.Logging.Constants;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase;
using EvriLix.SysTray.IoC;
using EvriLix.SysTray.Services.Background;
using EvriLix.SysTray.Services.Background.Tasks;
using EvriLix.SysTray.Services.Communication;
using EvriLix.SysTray.Services.MainApp.Contracts;
using UIComponents.Windows.Models;

namespace EvriLix.SysTray
{
    /// <summary>
    /// It handles nine notification types. Only TrayAppExitRequested does something other than
    /// queue a menu rebuild, and UserQuotaFetched stores the quota before queueing one.
    /// </summary>
    public class SysTrayInitializer :
        IDisposable,
        INotificationHandler<UpdateAggregatedSyncStatus>,
        INotificationHandler<MasterPasswordEntered>,
        INotificationHandler<TrayAppExitRequested>,
        INotificationHandler<LockersUpdated>,
        INotificationHandler<LockerUpdated>,
        INotificationHandler<UserQuotaFetched>,
        INotificationHandler<UserUnauthenticatedMessage>,
        INotificationHandler<UserAuthenticatedMessage>,
        INotificationHandler<UserKeyChainUnlocked>
    {
        private readonly CommunicationService _communicationService;
        private readonly BackgroundTasksService _backgroundTasksService;
        private readonly CurrentUser _currentUser;
        private readonly IMainAppStarter _mainAppStarter;
        private readonly IMounterHelper _mounterHelper;
        private readonly IErrorMessageService _errorMessageService;
        private readonly ILockerService _lockerService;
        private readonly ITrayLockerManager _trayLockerManager;
        private readonly IMooseAnalyticsManager _mooseAnalyticsManager;
        private readonly ICloudQueueService _cloudQueueService;
        private readonly IKeyChainLockService _keyChainLockService;
        private readonly IDevCycleClientWrapper _devCycleClientWrapper;
        private readonly IMelranexLogger _logger;
        private readonly IMainAppInfoService _mainAppInfoService;
        private readonly IMediator _mediator;
        private readonly IKeyChainManager _keyChainManager;
        private readonly IAuthScreenActivatorGrpcService _authScreenActivatorGrpcService;
        private readonly ITaskManager _taskManager;
        private readonly IDataCleanupService _dataCleanupService;
        private readonly ISessionControlGrpcService _sessionControlGrpcService;
        private readonly IKeyChainUnlockService _keyChainUnlockService;
        /// <summary>
        /// Every rebuild triggered by a notification or an authentication change is pushed here
        /// rather than run inline.
        /// </summary>
        private readonly LastTaskRunner _lastTaskRunner = new LastTaskRunner();

        /// <summary>
        /// Latest quota from UserQuotaFetched. It stays null until the first one arrives, and while
        /// null the header shows the loading text.
        /// </summary>
        private RalveRiaUserCloudQuota _metadata;
        /// <summary>
        /// The menu currently being built. Each rebuild replaces it with a new instance at its
        /// start, so it can be partly filled while a build runs or after one threw.
        /// </summary>
        private MainMenuInfo _info;
        /// <summary>
        /// The last fully built menu; set only after a rebuild has finished filling _info.
        /// </summary>
        private volatile MainMenuInfo _publishedInfo;

        /// <summary>
        /// Raised by both Quit menu items and by the TrayAppExitRequested handler.
        /// </summary>
        public event EventHandler ExitApplication;
        /// <summary>
        /// Carries the aggregated status computed during a rebuild, or None when the locker list is
        /// null.
        /// </summary>
        public event EventHandler<LockerStatus> SyncStatusUpdated;

        public SysTrayInitializer(
            CommunicationService communicationService,
            BackgroundTasksService backgroundTasksService,
            CurrentUser currentUser,
            IMainAppStarter mainAppStarter,
            IMounterHelper mounterHelper,
            IErrorMessageService errorMessageService,
            ITrayLockerManager trayLockerManager,
            IMooseAnalyticsManager mooseAnalyticsManager,
            ILockerService lockerService,
            ICloudQueueService cloudQueueService,
            IKeyChainLockService keyChainLockService,
            IDevCycleClientWrapper devCycleClientWrapper,
            IMainAppInfoService mainAppInfoService,
            IMediator mediator,
            IKeyChainManager keyChainManager,
            IAuthScreenActivatorGrpcService authScreenActivatorGrpcService,
            ITaskManager taskManager,
            IDataCleanupService dataCleanupService,
            ISessionControlGrpcService sessionControlGrpcService,
            IKeyChainUnlockService keyChainUnlockService,
            IMelranexLogger logger)
        {
            // These fields are assigned before the background task starts because
            // BackgroundInitialize passes _logger to GrpcLogger.Setup. The fields assigned after
            // the task starts are not read by it.
            _devCycleClientWrapper = devCycleClientWrapper;
            _mainAppInfoService = mainAppInfoService;
            _mediator = mediator;
            _keyChainManager = keyChainManager;
            _authScreenActivatorGrpcService = authScreenActivatorGrpcService;
            _taskManager = taskManager;
            _dataCleanupService = dataCleanupService;
            _sessionControlGrpcService = sessionControlGrpcService;
            _keyChainUnlockService = keyChainUnlockService;
            _logger = logger;

            TaskRunner.Run(BackgroundInitialize);

            HandleLogsCleanup();

            _communicationService = communicationService;
            _backgroundTasksService = backgroundTasksService;
            _currentUser = currentUser;
            _mainAppStarter = mainAppStarter;
            _mounterHelper = mounterHelper;
            _trayLockerManager = trayLockerManager;
            _errorMessageService = errorMessageService;
            _mooseAnalyticsManager = mooseAnalyticsManager;
            _lockerService = lockerService;
            _keyChainLockService = keyChainLockService;
            _cloudQueueService = cloudQueueService;

            // Both sources raise an OpenLockerWithSourceRequest. The handler treats a null request
            // as a request to open the main app without a locker.
            _lockerService.OpenLocker += OpenLocker;
            _mounterHelper.OpenLocker += OpenLocker;

            InitializeAnalytics();
        }

        private static void HandleLogsCleanup()
        {
            // Log cleanup runs only when the settings flag is on, and it runs as a background task
            // against the log output directory.
            if (SettingsManager.GetShouldCleanUpLogs())
            {
                TaskRunner.Run(CleanUpRalveRiaLogsTask.Run, RalveRiaLoggerConstants.RALVERIA_LOG_OUTPUT_DIRECTORY);
            }
        }

        private void InitializeAnalytics()
        {
            // The Google and Iterable managers are handed to extension methods as Lazy wrappers.
            // The third one is resolved at once through Value, so LoadMoose runs during
            // construction; it comes from the container rather than from the injected field.
            var googleAnalyticsManager =
                new Lazy<IAnalyticsManager>(AutofacInitializer.GetInstance<IAnalyticsManager>);

            googleAnalyticsManager.EnableGoogleAnalytics();

            var iterableAnalyticsManager =
                new Lazy<IIterableAnalyticsManager>(AutofacInitializer.GetInstance<IIterableAnalyticsManager>);

            iterableAnalyticsManager.EnableIterableAnalytics();

            var mooseAnalyticsManager =
                new Lazy<IMooseAnalyticsManager>(AutofacInitializer.GetInstance<IMooseAnalyticsManager>);

            mooseAnalyticsManager.Value.LoadMoose();
        }

        /// <summary>
        /// Queues a rebuild with the default layout, not the logout layout.
        /// </summary>
        private void AuthenticationChanged()
        {
            AddMenuUpdateToQueue();
        }

        private void BackgroundInitialize()
        {
            // Runs as a background task started by the constructor: gRPC logging is wired first,
            // then the pipe pattern is set, then global settings load.
            GrpcLogger.Setup(_logger);
            SetupGrpc();
            SettingsManager.LoadGlobalSettings();
        }

        /// <summary>
        /// Arms disposal. _disposed starts out true, so Dispose does nothing until this has been
        /// called.
        /// </summary>
        public void Initialize()
        {
            _disposed = false;
        }

        private void SetupGrpc()
        {
            // Sets the pipe name pattern on the shared IPC options singleton, so it applies
            // process-wide.
            IpcOptions.Instance.PipesPattern = "evrilix-*.*";
        }

        private void AddMenuUpdateToQueue(bool isLoggingOut = false)
        {
            // The rebuild itself is synchronous; it is wrapped to return a completed Task so the
            // runner can accept it.
            _lastTaskRunner.Push(() => { UpdateMainMenu(isLoggingOut); return Task.CompletedTask; });
        }

        private void UpdateMainMenu(bool isLoggingOut = false)
        {
            try
            {
                // A fresh instance is built each time, and _publishedInfo is replaced only at the
                // end, so readers of the published menu never get a half-filled one.
                _info = new MainMenuInfo();

                // Logout layout: only Open and Quit, with no header, status or lockers, published
                // at once.
                if (isLoggingOut)
                {
                    _info.AddMenuItem(Strings.OpenEvriLix, () => OpenMainApp(this, EventArgs.Empty));
                    _info.AddMenuItem(Strings.MenuQuitEvriLix, () => ExitApplication?.Invoke(this, EventArgs.Empty));
                    _publishedInfo = _info;

                    return;
                }

                // Starts false and becomes true only after the status and quota text are filled,
                // so a build that throws partway never carries a true flag with missing header
                // data.
                _info.IsHeaderInformationAllowed = false;

                if (IsHeaderInformationAllowed())
                {
                    UpdateAggregatedSyncStatus(_info);

                    _info.QuotaText = GetUsageString();
                    _info.IsHeaderInformationAllowed = true;
                }

                _info.AddMenuItem(Strings.OpenEvriLix, () => OpenMainApp(this, EventArgs.Empty));

                // Read on every rebuild, so the menu follows whether the keychain still needs its
                // password.
                _info.IsKeyChainUnlocked = !_keyChainLockService.NeedsPassword();

                // Locker items need both an authenticated user and a loaded locker list; otherwise
                // the menu goes straight to the separator.
                if (_currentUser.IsAuthenticated && _trayLockerManager.Lockers != null)
                {
                    PopulateLockerMenuItems();
                }

                _info.AddSeparator();

                if (_currentUser.IsAuthenticated)
                {
                    _info.AddMenuItem(Strings.MenuLogOut, () => OnLogOut());
                }

                _info.AddMenuItem(Strings.MenuQuitEvriLix, () => ExitApplication?.Invoke(this, EventArgs.Empty));
                // Published only after every item was added. If any step throws, the catch logs
                // the error and the previously published menu stays in place.
                _publishedInfo = _info;
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to update systray menu", ex);
            }
        }

        /// <summary>
        /// Examples: an authenticated user with two organization invites gives false. An
        /// authenticated user with no invites, or with a null User, gives true. A user who is not
        /// authenticated gives false.
        /// </summary>
        private bool IsHeaderInformationAllowed()
        {
            //If it's Logged in then Organization Stuff Can be present
            if(_currentUser.IsAuthenticated)
            {
                return !(_currentUser.User?.OrganizationInvites?.Any() ?? false);
            }

            //Otherwise false
            return false;
        }

        private void PopulateLockerMenuItems()
        {
            // Lockers marked Missing and lockers whose folder no longer exists are left out. If
            // none remain, no Lockers submenu is added.
            var lockers = _trayLockerManager.Lockers
                .Where(r => r.SyncStatus != LockerStatus.Missing && IO.DirectoryExists(r.Path))
                .ToArray();

            if (lockers.Length == 0)
            {
                return;
            }

            // Example: two local lockers and one cloud locker give the OnMyPC label, two items, a
            // separator, the OnEvriLixCloud label, and one item. With local lockers only, no
            // separator is added.
            var lockersMenu = _info.AddMenuItem(Strings.MenuLockers);
            var myComputerLockers = lockers.Where(r => !r.IsCloudLocker()).ToArray();
            var evriLixCloudLockers = lockers.Where(r => r.IsCloudLocker()).ToArray();

            if (myComputerLockers.Length != 0)
            {
                lockersMenu.AddMenuItem(Strings.OnMyPC);
                PopulateMenuItems(lockersMenu, myComputerLockers);

                if (evriLixCloudLockers.Length != 0)
                {
                    lockersMenu.AddSeparator();
                }
            }

            if (evriLixCloudLockers.Length != 0)
            {
                lockersMenu.AddMenuItem(Strings.OnEvriLixCloud);
                PopulateMenuItems(lockersMenu, evriLixCloudLockers);
            }
        }

        private void PopulateMenuItems(MenuItem menuItem, Locker[] lockers)
        {
            // Each group is sorted with LockersComparer before its items are added, so the menu
            // order does not depend on the manager's list order.
            foreach (var locker in lockers.OrderBy(r => r, new LockersComparer()))
            {
                // foreach gives each iteration its own variable, so each closure opens the locker
                // of its own item.
                menuItem.AddMenuItem(locker.ContainerNameUnextended(), () =>
                {
                    // As OpenMainApp: a main app that cannot be started is logged, not thrown out of the click.
                    try
                    {
                        OpenLocker(this, locker);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("Could not open locker", ex);
                    }
                });
            }
        }

        private void OnLogOut()
        {
            // When the main app runs, logout is started through it over gRPC. Otherwise the tray
            // shows the logout menu and runs the cleanup itself.
            if (_mainAppInfoService.IsAppRunning())
            {
                _sessionControlGrpcService.BeginLogout();
            }
            else
            {
                // Publishes the logout layout directly, bypassing the queue, before the cleanup
                // service unauthenticates the user.
                UpdateMainMenu(isLoggingOut: true);
                _dataCleanupService.Unauthenticate();
            }
        }

        private void UpdateAggregatedSyncStatus(MainMenuInfo menu)
        {
            // With no locker list, no status line is added and subscribers receive None.
            if (_trayLockerManager.Lockers == null)
            {
                SyncStatusUpdated?.Invoke(this, LockerStatus.None);

                return;
            }

            // The helper's status and text may be overridden below. Example: with the queue
            // running and an aggregate of Synced, the text becomes Syncing and the status stays
            // Synced. With the queue idle, an aggregate of Checking and a keychain needing its
            // password, the status becomes Syncing with the waiting-updates text.
            var (aggregatedStatus, statusText) = AggregatedStatusHelper.GetAggregatedSyncStatus(_trayLockerManager.Lockers);

            _communicationService.CheckAppRunning();
            if (_cloudQueueService.IsQueueRunning)
            {
                statusText = aggregatedStatus == LockerStatus.Synced
                    ? Strings.Syncing
                    : Strings.CheckingFiles;
            }
            else
            if (aggregatedStatus == LockerStatus.Synced ||
                aggregatedStatus == LockerStatus.Checking)
            {
                if (_keyChainLockService.NeedsPassword())
                {
                    aggregatedStatus = LockerStatus.Syncing;
                    statusText = Strings.NewUpdatesAreWaitingToBeSynced;
                }
            }

            menu.AddMenuStatus(aggregatedStatus, statusText);
            SyncStatusUpdated?.Invoke(this, aggregatedStatus);
        }

        private string GetUsageString()
        {
            if (_metadata == null)
            {
                return Strings.Loading;
            }

            // Produces "<percentage>% of <total>", where both parts come from the cloud quota
            // extension helpers applied to Used and Total.
            return string.Format("{0}% of {1}", _metadata.Used.CloudQuotaGetPercentage(_metadata.Total), _metadata.Total.CloudQuotaFormatBytes());
        }

        /// <summary>
        /// Shaped as an event handler so it can be wired to UI events. It opens the main app with
        /// no locker and logs, rather than rethrows, any failure to start it.
        /// </summary>
        public void OpenMainApp(object sender, EventArgs e)
        {
            try
            {
                OpenLocker(sender, null);
            }
            catch (Exception ex)
            {
                _logger.Error("Could not open main app", ex);
            }
        }

        /// <summary>
        /// Adapter for the OpenLocker events: a request carries a locker and a source, and a null
        /// request opens the main app itself.
        /// </summary>
        private void OpenLocker(object sender, OpenLockerWithSourceRequest e)
        {
            if (e != null)
            {
                OpenLocker(sender, e.Locker, e.Source);
            }
            else
            {
                OpenLocker(sender, (Locker)null);
            }
        }

        private void OpenLocker(object sender, Locker locker, LockerSource source = LockerSource.DirectAccess)
        {
            // Missing folder: the locker is marked Missing in the manager and the menu is rebuilt
            // synchronously, so the filter drops it. The user then sees an error instead of the
            // app starting.
            if (locker != null && !IO.DirectoryExists(locker.Path))
            {
                locker.SyncStatus = LockerStatus.Missing;
                _trayLockerManager.UpdateLockerSyncStatus(locker, locker.SyncStatus);
                UpdateMainMenu();

                _errorMessageService.ShowErrorMessage(Strings.SelectedLockerNotFound);

                return;
            }

            // A null locker passes a null path, which starts the main app without a locker. The
            // source defaults to DirectAccess, as used by menu clicks.
            _mainAppStarter.Start(locker?.Path, source);
        }

        /// <summary>
        /// The master password is reset in the main app: it is started and shows its reset screen.
        /// </summary>
        public async Task ResetMasterPassword(object sender, EventArgs e)
        {
            OpenMainApp(sender, e);
            // Activation is awaited after OpenMainApp returns. Because OpenMainApp logs start
            // failures instead of throwing, activation is still attempted when the start failed.
            await _authScreenActivatorGrpcService.ActivateResetMasterPasswordScreen();
        }

        public async Task<Result> OnPasswordEnteredAsync(SecureValue password)
        {
            // When the keychain secret is already set, the password is not used and success is
            // returned.
            if (_keyChainManager.IsKeyChainSecretSet())
            {
                return Result.Ok();
            }

            return await _keyChainUnlockService.UnlockKeyChainAsync(password);
        }

        public MainMenuInfo GetMenuInfo()
        {
            // The first call, with nothing published yet, builds the menu synchronously on the
            // caller's thread. If that build failed, the partly filled _info is returned instead
            // of null.
            if (_publishedInfo == null)
            {
                UpdateMainMenu();
            }

            return _publishedInfo ?? _info;
        }

        public Task Handle(UpdateAggregatedSyncStatus notification, CancellationToken cancellationToken)
        {
            AddMenuUpdateToQueue();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Starts as true so that Dispose is a no-op until Initialize runs.
        /// </summary>
        private bool _disposed = true;

        public Task Handle(LockersUpdated notification, CancellationToken cancellationToken)
        {
            AddMenuUpdateToQueue();
            return Task.CompletedTask;
        }

        public Task Handle(LockerUpdated notification, CancellationToken cancellationToken)
        {
            AddMenuUpdateToQueue();
            return Task.CompletedTask;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Stops repeated teardown, and also skips teardown when Initialize was never called.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // The runner is cleared first, then event subscriptions on this object and on the
                // queue service are detached before the queue is stopped.
                _lastTaskRunner?.Clear();
                DisposeHelper.DetachEvents(this);
                DisposeHelper.DetachEvents(_cloudQueueService);
                _cloudQueueService.Stop();
                // Not awaited. The method awaits CloseMainApp before Shutdown and Dispose, so
                // those steps can complete after Dispose has returned.
                DisposeCommunicationService();
                // Unloading analytics is handed to a background task.
                TaskRunner.Run(DisposeAnalytics);
                _backgroundTasksService?.Dispose();
                _devCycleClientWrapper.DisposeClient();
            }

            // When called from the finalizer (disposing false), this only sets the flag and leaves
            // the injected services untouched.
            _disposed = true;

        }

        private async Task DisposeCommunicationService()
        {
            if (_communicationService != null)
            {
                // Asks the main app to close before the service is shut down and disposed.
                await _communicationService.CloseMainApp();
            }

            _communicationService?.Shutdown();
            _communicationService?.Dispose();
        }

        private void DisposeAnalytics()
        {
            _mooseAnalyticsManager.UnloadMoose();
        }
    
        public void Dispose()
        {
            Dispose(disposing: true);
            // Keeps the finalizer from later calling Dispose(false) on an object already disposed.
            GC.SuppressFinalize(this);
        }

        public Task Handle(MasterPasswordEntered notification, CancellationToken cancellationToken)
        {
            AddMenuUpdateToQueue();
            return Task.CompletedTask;
        }

        public Task Handle(TrayAppExitRequested notification, CancellationToken cancellationToken)
        {
            // A restart request is registered on the active tray instance before ExitApplication
            // is raised.
            if (notification.Restart)
            {
                TrayApp.ActiveInstance.DoRequestRestart();
            }

            ExitApplication?.Invoke(this, EventArgs.Empty);

            return Task.CompletedTask;
        }

        public Task Handle(UserQuotaFetched notification, CancellationToken cancellationToken)
        {
            // Stored before queueing so that the queued rebuild reads the new quota for its
            // header.
            _metadata = notification.Quota;
            AddMenuUpdateToQueue();
            return Task.CompletedTask;
        }

        public Task Handle(UserUnauthenticatedMessage notification, CancellationToken cancellationToken)
        {
            AddMenuUpdateToQueue();
            return Task.CompletedTask;
        }

        public Task Handle(UserAuthenticatedMessage notification, CancellationToken cancellationToken)
        {
            AddMenuUpdateToQueue();
            return Task.CompletedTask;
        }

        public Task Handle(UserKeyChainUnlocked notification, CancellationToken cancellationToken)
        {
            AddMenuUpdateToQueue();
            return Task.CompletedTask;
        }

        ~SysTrayInitializer()
        {
            // Passes false so that only the disposed flag is touched.
            Dispose(disposing: false);
        }
    }
}
