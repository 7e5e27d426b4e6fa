/*
 * Backs the settings screen, marked with a single-instance app scope. On activation it loads each
 * option from the user settings store, the registry and backend gRPC services into bindable
 * properties. On deactivation it sends change events by comparing those properties with the stored
 * values, then writes them back. Property setters keep linked options consistent: auto-start with
 * tray auto-start, and the auto-lock switch with its timeout. Changing the lockers folder
 * validates the chosen path, moves the lockers through a gRPC service while a progress view is
 * shown, stores the new path and reports the result as a toast.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Caliburn.Micro;
using Microsoft.Win32;
using EvriLix.AuthenticationUI.Interfaces;
using EvriLix.CloudUI.ViewModels;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.Authentication;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Helpers;
using EvriLix.Core.Registry;
using EvriLix.Core.Settings;
using EvriLix.Core.Topics.AccountSettings;
using EvriLix.Core.UserSession;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Enums.ScreenNavigation;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Client.Messages.ScreenNavigation;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Infrastructure.CalvoTra;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.Settings.Messages;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Settings.ViewModels
{
    [AppScope(Scope.SingleInstance)]
    public class SettingsViewModel : Screen
    {
        /// <summary>
        /// Timeout in minutes applied when auto-lock is switched on while the stored timeout is 0.
        /// </summary>
        private const int DEFAULT_AUTOLOCK_TIMEOUT = 15;

        private readonly IEventAggregator _eventAggregator;
        private readonly CalvoTraService _calvoTraService;
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly IBiometricAuthenticationGrpcService _biometricAuthenticationGrpcService;
        private readonly IAuthenticationDialogService _authenticationDialogService;
        private readonly IFeatureToggleService _featureToggleService;
        private readonly IAccountSettingsEventsService _accountSettingsEventsService;
        private readonly IFileDialogService _fileDialogService;
        private readonly IMessageDialogService _messageDialogService;
        private readonly ICurrentUser _user;
        private readonly LockersLocationMoveProgressViewModel _lockersLocationLoaderVm;
        private readonly ILockersLocationGrpcService _lockersLocationGrpcService;
        private readonly IMelranexLogger _logger;
        private readonly ITrayAppStatusGrpcService _trayAppStatusGrpcService;
        private bool _autoStart;
        private bool _mfaEnabled;
        private bool _windowsHelloAvailable;
        private bool _windowsHelloEnabled;
        private bool _windowsHelloVisible;
        private bool _autoStartSysTrayApp;
        private bool _shareStats;
        private string _appVersion;
        private string _updateStatus;
        private bool _downloadInstantly;
        private bool _isReadonlyWarningVisible;
        private bool _autoLock;
        private int _autoLockTimeout;
        private string _autoLockText;
        private CopyOrMoveEnum _dragDropOption;
        private LockerDestinationEnum _lockerDestinationOption;
        private CopyOrMoveEnum _lockerOperationOption;
        private string _lockersLocation;

        /// <summary>
        /// Starts true so the screen stays blocked until OnActivateAsync replaces it with the real
        /// sync status; later locker updates refresh it too.
        /// </summary>
        private bool _anyOperationsRunning = true; // We set it to true as default to prevents users from interacting with the window before its content is fully loaded
        public bool AnyOperationsRunning
        {
            get => _anyOperationsRunning;
            set => Set(ref _anyOperationsRunning, value);
        }

        public bool AutoStart
        {
            get => _autoStart;
            // Turning auto-start off also clears tray auto-start, so the tray option can never
            // stay on without auto-start.
            set
            {
                Set(ref _autoStart, value);
                if (!_autoStart) AutoStartSysTrayApp = false;
            }
        }

        public bool MultiFactorEnabled
        {
            get => _mfaEnabled;
            set => Set(ref _mfaEnabled, value);
        }

        public bool WindowsHelloAvailable
        {
            get => _windowsHelloAvailable;
            set => Set(ref _windowsHelloAvailable, value);
        }

        public bool WindowsHelloEnabled
        {
            get => _windowsHelloEnabled;
            set => Set(ref _windowsHelloEnabled, value);
        }

        public bool WindowsHelloVisible
        {
            get => _windowsHelloVisible;
            set => Set(ref _windowsHelloVisible, value);
        }

        public bool AutoStartSysTrayApp
        {
            get => _autoStartSysTrayApp;
            // The value is stored first and raised, then undone if AutoStart is off; setting true
            // while AutoStart is false ends as false after a second change notification.
            set
            {
                Set(ref _autoStartSysTrayApp, value);
                if (!AutoStart && _autoStartSysTrayApp) AutoStartSysTrayApp = false;
            }
        }

        public bool ShareStats
        {
            get => _shareStats;
            set => Set(ref _shareStats, value);
        }

        public string AppVersion
        {
            get => _appVersion;
            set => Set(ref _appVersion, value);
        }

        public string UpdateStatus
        {
            get => _updateStatus;
            set => Set(ref _updateStatus, value);
        }

        public bool DownloadInstantly
        {
            get => _downloadInstantly;
            set => Set(ref _downloadInstantly, value);
        }

        public bool IsReadonlyWarningVisible
        {
            get => _isReadonlyWarningVisible;
            set => Set(ref _isReadonlyWarningVisible, value);
        }

        public bool AutoLock
        {
            get => _autoLock;
            // The timeout, not this flag, is what gets persisted, so the two are kept in step: on
            // with timeout 0 becomes 15 minutes, off forces 0. An existing non-zero timeout is
            // kept when switching on.
            set
            {
                Set(ref _autoLock, value);
                if (AutoLock && AutoLockTimeout == 0) AutoLockTimeout = DEFAULT_AUTOLOCK_TIMEOUT;
                if (!AutoLock) AutoLockTimeout = 0;
            }
        }

        public int AutoLockTimeout
        {
            get => _autoLockTimeout;
            // The display text is rebuilt only for positive values; setting 0 leaves the previous
            // text in place.
            set
            {
                if (value > 0) AutoLockText = string.Format(Strings.AutoLockText, value);
                Set(ref _autoLockTimeout, value);
            }
        }

        public string AutoLockText
        {
            get => _autoLockText;
            set => Set(ref _autoLockText, value);
        }

        public CopyOrMoveEnum DragDropOption
        {
            get => _dragDropOption;
            set => Set(ref _dragDropOption, value);
        }

        public LockerDestinationEnum LockerDestinationOption
        {
            get => _lockerDestinationOption;
            set => Set(ref _lockerDestinationOption, value);
        }

        public CopyOrMoveEnum LockerOperationOption
        {
            get => _lockerOperationOption;
            set => Set(ref _lockerOperationOption, value);
        }

        public string LockersLocation
        {
            get => _lockersLocation;
            set => Set(ref _lockersLocation, value);
        }

        public SettingsViewModel(
            IEventAggregator eventAggregator,
            CalvoTraService calvoTraService,
            IUserSettingsManager userSettingsManager,
            IBiometricAuthenticationGrpcService biometricAuthenticationGrpcService,
            IAuthenticationDialogService authenticationDialogService,
            IFeatureToggleService featureToggleService,
            IAccountSettingsEventsService accountSettingsEventsService,
            IFileDialogService fileDialogService,
            IMessageDialogService messageDialogService,
            LockersLocationMoveProgressViewModel lockersLocationLoaderVm,
            ICurrentUser user,
            ILockersLocationGrpcService lockersLocationGrpcService,
            ITrayAppStatusGrpcService trayAppStatusGrpcService,
            IMainAppLockerManager mainAppLockerManager,
            IMelranexLogger logger)
        {
            _trayAppStatusGrpcService = trayAppStatusGrpcService;
            _logger = logger;
            _lockersLocationGrpcService = lockersLocationGrpcService;
            _user = user;
            _lockersLocationLoaderVm = lockersLocationLoaderVm;
            _messageDialogService = messageDialogService;
            _fileDialogService = fileDialogService;
            _eventAggregator = eventAggregator;
            _calvoTraService = calvoTraService;
            _userSettingsManager = userSettingsManager;
            _biometricAuthenticationGrpcService = biometricAuthenticationGrpcService;
            _authenticationDialogService = authenticationDialogService;
            _featureToggleService = featureToggleService;
            _accountSettingsEventsService = accountSettingsEventsService;

            // Any locker change re-queries whether a sync is running, which blocks or unblocks the
            // screen through AnyOperationsRunning.
            mainAppLockerManager.LockerUpdated += CheckForRunningSync;
        }

        /// <summary>
        /// Event handler for locker updates; runs the query asynchronously and overwrites
        /// AnyOperationsRunning with its answer.
        /// </summary>
        private async void CheckForRunningSync(object sender, Data.Lockers.Locker e)
        {
            AnyOperationsRunning = await _trayAppStatusGrpcService.IsSyncInProgress();
        }

        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            await _eventAggregator.PublishOnUIThreadAsync(new SetScreenNavigatorActionsMessage(ReturnScreenType.Wrapper));

            // Cleared on each activation so stale values from the previous visit do not show.
            UpdateStatus = string.Empty;
            AppVersion = string.Empty;

            var systemStartup = RegistryService.SystrayAutoStartEnabled();
            var accountStartup = RegistryService.EvriLixAutoStartEnabled();
            // AutoStart must be assigned before AutoStartSysTrayApp, otherwise the tray setter
            // could see AutoStart still false and reset itself.
            AutoStart = accountStartup || systemStartup;
            AutoStartSysTrayApp = systemStartup;
            ShareStats = _userSettingsManager.GetShareStats();
            DragDropOption = _userSettingsManager.GetCopyMoveSelection();
            // The timeout is loaded before the switch so the AutoLock setter sees the stored
            // value; e.g. stored 30 keeps 30, stored 0 makes AutoLock false and keeps 0.
            AutoLockTimeout = _userSettingsManager.GetAutoLockTimeoutMinutes();
            AutoLock = _userSettingsManager.GetAutoLockTimeoutMinutes() > 0;
            LockerDestinationOption = _userSettingsManager.GetLockerDestinationOption();
            LockerOperationOption = _userSettingsManager.GetLockerOperationOption();
            DownloadInstantly = _userSettingsManager.GetDownloadOffloadedInstantly();
            IsReadonlyWarningVisible = _userSettingsManager.GetWarnBeforeOpeningReadonlyLocker();
            LockersLocation = SettingsManager.GetLockersLocation();

            UpdateMultiFactorAuthenticationStatus();
            // Windows Hello state is fetched in the background and is not awaited, so activation
            // does not wait for the three service calls.
            TaskRunner.Run(UpdateWindowsHelloLoginStatus);

            await base.OnActivateAsync(cancellationToken);
            // Only after activation completes is the blocking flag replaced with the real sync
            // status.
            AnyOperationsRunning = await _trayAppStatusGrpcService.IsSyncInProgress();
        }

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            // Saving runs in the background and is not awaited; deactivation proceeds without
            // waiting for it.
            TaskRunner.Run(SaveSettings);
            return base.OnDeactivateAsync(close, cancellationToken);
        }

        /// <summary>
        /// The analytics checks compare the screen values with what is still stored, so they must
        /// run before UpdateSettings overwrites the stored values.
        /// </summary>
        private void SaveSettings()
        {
            SendAutoLockSettingsToAnalytics();
            SendAutoStartClientSettingsToAnalytics();
            SendAppMinimizedSettingsToAnalytics();
            SendDoubleClickSettingsToAnalytics();
            SendAnonymousDataSettingsToAnalytics();

            UpdateSettings();
        }

        /// <summary>
        /// Sends an event only when the choice differs from the stored one. The disabled event goes
        /// out before the new value is saved, the enabled event after.
        /// </summary>
        private void SendAnonymousDataSettingsToAnalytics()
        {
            var hasEnabled = false;
            if (ShareStats != _userSettingsManager.GetShareStats())
            {
                if (ShareStats)
                    hasEnabled = true;
                else
                    _accountSettingsEventsService.AnonymousDataDisabled();
            }

            // Share-stats is saved here rather than in UpdateSettings.
            _ = _userSettingsManager.SetShareStats(ShareStats);

            if (hasEnabled)
                _accountSettingsEventsService.AnonymousDataEnabled();
        }

        /// <summary>
        /// Any change of the timeout counts; e.g. stored 15 and now 30 sends AutoLockEnabled(30),
        /// while stored 15 and now 0 means AutoLock is off and sends AutoLockDisabled.
        /// </summary>
        private void SendAutoLockSettingsToAnalytics()
        {
            if (AutoLockTimeout == _userSettingsManager.GetAutoLockTimeoutMinutes()) return;

            if (AutoLock)
                _accountSettingsEventsService.AutoLockEnabled((ulong)AutoLockTimeout);
            else
                _accountSettingsEventsService.AutoLockDisabled();
        }

        private void SendAutoStartClientSettingsToAnalytics()
        {
            // The client-only auto-start counts as on only when tray auto-start is off; AutoStart
            // true with tray true gives false here.
            var currValue = AutoStart && !AutoStartSysTrayApp;
            // Compared with the current registry value, which UpdateSettings has not yet rewritten
            // at this point.
            var prevValue = RegistryService.EvriLixAutoStartEnabled();

            if (currValue == prevValue) return;

            if (currValue)
                _accountSettingsEventsService.AutoStartClientEnabled();
            else
                _accountSettingsEventsService.AutoStartClientDisabled();
        }

        /// <summary>
        /// Sends an event only when tray auto-start differs from the registry value.
        /// </summary>
        private void SendAppMinimizedSettingsToAnalytics()
        {
            var prevValue = RegistryService.SystrayAutoStartEnabled();

            if (AutoStartSysTrayApp == prevValue) return;

            if (AutoStartSysTrayApp)
                _accountSettingsEventsService.LaunchAppMinimizedEnabled();
            else
                _accountSettingsEventsService.LaunchAppMinimizedDisabled();
        }

        /// <summary>
        /// Sends an event only when the double-click download choice differs from the stored value.
        /// </summary>
        private void SendDoubleClickSettingsToAnalytics()
        {
            if (DownloadInstantly == _userSettingsManager.GetDownloadOffloadedInstantly()) return;

            if (DownloadInstantly)
                _accountSettingsEventsService.DownloadOnDoubleClickEnabled();
            else
                _accountSettingsEventsService.DownloadOnDoubleClickDisabled();
        }

        /// <summary>
        /// Writes every setting except share-stats; also called right after a successful lockers
        /// move, which persists the other current screen values at that moment as well.
        /// </summary>
        private void UpdateSettings()
        {
            _ = _userSettingsManager.SetDownloadOffloadedInstantly(DownloadInstantly);
            _ = _userSettingsManager.SetLockerDestinationOption(LockerDestinationOption);
            _ = _userSettingsManager.SetLockerOperationOption(LockerOperationOption);
            _ = _userSettingsManager.SetWarnBeforeOpeningReadonlyLocker(IsReadonlyWarningVisible);
            _ = _userSettingsManager.SetCopyMoveSelection(DragDropOption);
            _ = _userSettingsManager.SetAutoLockTimeoutMinutes(AutoLockTimeout);

            // Applies both auto-start flags together to the start-up configuration.
            SettingsManager.ToggleAutoStart(AutoStart, AutoStartSysTrayApp);
        }

        /// <summary>
        /// Opens the URI from the service with Process.Start; the MFA flag on this screen is not
        /// changed here.
        /// </summary>
        public async Task MfaSwitchClicked(object sender, MouseButtonEventArgs e)
        {
            var ucpResult = await _calvoTraService.GetCalvoTraUcpUri(CancellationToken.None);
            Process.Start(ucpResult.ToString());
        }

        public async Task WindowsHelloSwitchClicked(object sender, MouseButtonEventArgs e)
        {
            // Marks the routed mouse event handled so other handlers along the route do not
            // process it; the displayed state is instead refreshed from the service once the
            // action has finished.
            e.Handled = true;
            if (WindowsHelloEnabled)
                await DisableWindowsHelloLogin();
            else
                await EnableWindowsHelloLogin();
            // Runs on every click, including when enabling was cancelled or failed, so the switch
            // always reflects the service state.
            TaskRunner.Run(UpdateWindowsHelloLoginStatus);
        }

        private async Task EnableWindowsHelloLogin()
        {
            // Enabling requires the master password to be confirmed first; cancelling or failing
            // leaves the setting untouched.
            var result = await _authenticationDialogService.ShowConfirmMasterPassword();
            if (!result.Success) return;

            // The analytics event is sent only if the service reports success.
            if ((await _biometricAuthenticationGrpcService.EnableWindowsHelloLogin()).Success)
                _accountSettingsEventsService.UseBiometricsEnabled();
        }

        private async Task DisableWindowsHelloLogin()
        {
            // The analytics event is sent only if the service reports success.
            if ((await _biometricAuthenticationGrpcService.DisableWindowsHelloLogin()).Success)
                _accountSettingsEventsService.UseBiometricsDisabled();
        }

        public void ShowSignInOptions()
        {
            // Opens the Windows sign-in options page through the ms-settings URI scheme.
            ProcessStartHelper.StartProcess("ms-settings:signinoptions");
        }

        public async Task Close()
        {
            await TryCloseAsync();
        }

        /// <summary>
        /// Returns immediately without awaiting. The first continuation stores the queried flag,
        /// and the second sends analytics only when sendAnalytics is true, after the flag has been
        /// set.
        /// </summary>
        public void UpdateMultiFactorAuthenticationStatus(bool sendAnalytics = false)
        {
            _userSettingsManager
                .IsMultiFactorAuthenticationEnabled()
                .ContinueWith(task => MultiFactorEnabled = task.Result)
                .ContinueWith(task => FireMfaAnalytics(sendAnalytics));
        }

        public async Task UpdateWindowsHelloLoginStatus()
        {
            // The three queries run one after another. Available and enabled come from the
            // biometric service; visibility comes from the feature toggle.
            WindowsHelloAvailable = await _biometricAuthenticationGrpcService.IsWindowsHelloAvailable();
            WindowsHelloEnabled = await _biometricAuthenticationGrpcService.IsWindowsHelloEnabled();
            WindowsHelloVisible = await _featureToggleService.IsWindowsHelloEnabled();

            // Subscribers receive the enabled state just read from the service.
            await _eventAggregator.PublishOnUIThreadAsync(new LoginOptionsChangedMessage(WindowsHelloEnabled));
        }

        private void FireMfaAnalytics(bool sendAnalytics)
        {
            // The default call from activation passes false, so no event is sent there.
            if (!sendAnalytics) return;

            if (MultiFactorEnabled)
                _accountSettingsEventsService.UseMfaEnabled();
            else
                _accountSettingsEventsService.UseMfaDisabled();
        }

        public async Task ChangeLockersLocation()
        {
            // Opens a folder picker starting at the current lockers location; the last string is
            // passed along with it.
            var selection = _fileDialogService.GetFolder(Strings.ChooseLocation, null, false, LockersLocation,
                Strings.LockerCantBeCreatedInExistingLocker);

            // The picker returned no folder, so nothing changes.
            if (!selection.HasValue)
            {
                return;
            }

            if (!ValidateLocation(selection))
                return;

            // The progress view is shown before the move starts; the finally block reactivates
            // this screen afterwards whatever the outcome.
            await _lockersLocationLoaderVm.Show(selection.Value);

            try
            {
                // Moves the lockers from the current location to the chosen folder;
                // LockersLocation still holds the old path here.
                var result = await _lockersLocationGrpcService.MoveLockers(LockersLocation, selection.Value);
                if (result.Success)
                {
                    // Updated before UpdateSettings runs, so the saved settings reflect the new
                    // location.
                    LockersLocation = selection.Value;
                    UpdateSettings();
                    await _eventAggregator.PublishOnUIThreadAsync(new BasicToastNotificationMessage(
                        Strings.LockersLocationChangeSuccess,
                        Data.Client.Enums.ToastNotificationResult.Success, true));
                    
                    LockersLocation = selection.Value;
                    SettingsManager.SetLockersLocation(LockersLocation);
                    // The cloud locker path is derived again for the current user once the new
                    // location is stored.
                    SettingsManager.SetCloudLockerPath(_user.User.Id);
                }
                else
                {
                    // A not-enough-space failure gets its own header and subtext; every other
                    // failure uses the generic change-error texts.
                    var toastMessage = result.IsNotEnoughSpaceError
                        ? Strings.LockersLocationNotEnoughSpaceHeader
                        : Strings.LockersLocationChangeError;
                    var toastSubMessage = result.IsNotEnoughSpaceError
                        ? Strings.LockersLocationNotEnoughSpaceSubHeader
                        : Strings.LockersLocationChangeErrorSubText;
                    await _eventAggregator.PublishOnUIThreadAsync(new BasicToastNotificationMessage(toastMessage,
                        Data.Client.Enums.ToastNotificationResult.Warning, true, toastSubMessage));
                }
            }
            catch (Exception ex)
            {
                // Any exception from the move or the success steps is logged and reported with the
                // same generic warning toast as a failed move.
                _logger.Error($"Error while changing lockers location, ex: {ex}", ex, MelranexLoggerScope.Internal);
                await _eventAggregator.PublishOnUIThreadAsync(new BasicToastNotificationMessage(
                    Strings.LockersLocationChangeError,
                    Data.Client.Enums.ToastNotificationResult.Warning, true, Strings.LockersLocationChangeErrorSubText));
            }
            finally
            {
                // Runs in all outcomes, bringing the settings screen back after the progress view.
                await _eventAggregator.PublishOnUIThreadAsync(new ActivateScreenMessage(this));
            }
        }

        /// <summary>
        /// Expects a path with a value. A path inside the current location fails at once with one
        /// warning. The locker and system-folder checks both run, so a path matching both shows two
        /// warnings before returning false.
        /// </summary>
        private bool ValidateLocation(Option<string> path)
        {
            var isValid = true;
            if (path.Value.IsInFolder(LockersLocation))
            {
                _messageDialogService.ShowWarningMessage(Strings.LockersLocationOldPathSelected, Strings.EvriLixTitle);
                return false;
            }
            if (path.Value.IsInLocker() || path.Value.IsLocker())
            {
                _messageDialogService.ShowWarningMessage(Strings.LockerCantBeCreatedInExistingLocker, Strings.EvriLixTitle);
                isValid = false;
            }
            if (path.Value.IsSystemDirectory())
            {
                _messageDialogService.ShowWarningMessage(Strings.NoPermissionsForFolder, Strings.EvriLixTitle);
                isValid = false;
            }

            return isValid;
        }
    }
}
