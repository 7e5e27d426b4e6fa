/*
 * Coordinates the application's main window: it conducts the file explorer, loading, recovery,
 * settings and any message-supplied screen, keeping one active, and reacts to event-aggregator
 * messages that switch screens, show the master-password overlay, lock, restart or close the app.
 * The constructor registers the first screens and hooks the global messenger, system session
 * switches and user changes, while OnInitializeAsync subscribes to the aggregator and shows the
 * setting-up screen. A locker action is stored in NextActionArguments and consumed by
 * OnUserPrepared, which runs it on a worker thread before loading the locker, onboarding and
 * feedback. A DispatcherTimer reset by mouse and keyboard input drives auto-lock, and the close
 * paths share CleanUpState.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Caliburn.Micro;
using Microsoft.Win32;
using EvriLix.AnalyticsUI.Services;
using EvriLix.AppUpdateUI.Interfaces.ForceUpdate;
using EvriLix.AppUpdateUI.Messages;
using EvriLix.AppUpdateUI.ViewModels.ForceUpdate;
using EvriLix.AuthenticationUI.Interfaces.UserSession;
using EvriLix.Cloud;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.Authentication;
using EvriLix.Core.Functional.Helpers;
using EvriLix.Core.Helpers.ProcessStartService;
using EvriLix.Core.Settings;
using EvriLix.Core.Topics.Auth;
using EvriLix.Core.Topics.AppLifecycle;
using EvriLix.Core.UserSession;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.ToastNotifications;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Client.Messages.Clipboard;
using EvriLix.Data.Client.Messages.Feedback;
using EvriLix.Data.Contracts;
using EvriLix.Data.Contracts.Auth;
using EvriLix.Data.Contracts.Cleanup;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;
using EvriLix.Data.Models;
using EvriLix.FeedbackUI.Interfaces;
using EvriLix.FeedbackUI.Messages;
using EvriLix.FeedbackUI.ViewModels;
using EvriLix.FileExplorer.Messages;
using EvriLix.FileExplorer.ViewModels;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.FileSystem.Shared.Structure.Locker;
using EvriLix.Logging.Interfaces;
using EvriLix.MenuBar.Messages;
using EvriLix.OnboardingUI.ViewModels;
using EvriLix.OnboardingUI.ViewModels.Loading;
using EvriLix.Onboarding.MasterPassword.Messages;
using EvriLix.Onboarding.MasterPassword.ViewModels;
using EvriLix.Onboarding.Recovery.ViewModels;
using EvriLix.OrganizationUI.Events;
using EvriLix.ProgressBar.Views;
using EvriLix.Services;
using IFeatureToggleService = EvriLix.Core.Contracts.IFeatureToggleService;
using EvriLix.Services.GlobalMessengerService;
using EvriLix.Services.IPC;
using EvriLix.Services.LockerLoader;
using EvriLix.Services.UpdaterService;
using EvriLix.Settings.ViewModels;
using EvriLix.Shell.Messages;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Utils;
using EvriLix.ToastNotifications.Interfaces;
using EvriLix.UICommon.Extensions;
using Scope = EvriLix.SystemBase.Utils.Scope;
using ActivateScreenMessage = EvriLix.Data.Client.Messages.ActivateScreenMessage;
using ApplicationCloseRequestedMessage = EvriLix.Shell.Messages.ApplicationCloseRequestedMessage;
using BackToExplorerMessage = EvriLix.Data.Client.Messages.BackToExplorerMessage;
using CloseEnterMpViewModelMessage = EvriLix.Data.Client.Messages.CloseEnterMpViewModelMessage;
using CloseFeedbackContainerMessage = EvriLix.FeedbackUI.Messages.CloseFeedbackContainerMessage;
using ContainerReadyToInitializeMessage = EvriLix.Data.Client.Messages.ContainerReadyToInitializeMessage;
using WindowCloseRequestedMessage = EvriLix.Data.Client.Messages.WindowCloseRequestedMessage;
using LogoutRequestedMessage = EvriLix.Data.Client.Messages.LogoutRequestedMessage;

namespace EvriLix.Shell
{
    using Application = System.Windows.Application;

    /// <summary>
    /// Acts as a one-active collection conductor: Items holds the screens it can switch between,
    /// ActiveItem is the one shown, and many of the IHandle message handlers end in
    /// ActivateItemAsync, which this class overrides to gate on force update.
    /// </summary>
    [AppScope(
        Scope.SingleInstance,
        isMainApp: false,
        appUsing: AppUsing.EvriLix)]
    public class ShellViewModel : Conductor<Screen>.Collection.OneActive,
        IHandle<ReturnToLastScreenMessage>,
        IHandle<ContainerReadyToInitializeMessage>,
        IHandle<ShowEnterMasterPasswordScreenMessage>,
        IHandle<WindowCloseRequestedMessage>,
        IHandle<BackToExplorerMessage>,
        IHandle<ShowCreateMasterPasswordScreen>,
        IHandle<BringToFrontMessage>,
        IHandle<ShowInExplorerMessage>,
        IHandle<ShowSettingsMessage>,
        IHandle<DialogWindowClosedMessage>,
        IHandle<CloseEnterMpViewModelMessage>,
        IHandle<UpdateInstalledMessage>,
        IHandle<ApplicationCloseRequestedMessage>,
        IHandle<OrganizationInvitesProcessed>,
        IHandle<LockerLoadedMessage>,
        IHandle<ActivateFeedbackDialogMessage>,
        IHandle<CloseFeedbackContainerMessage>,
        IHandle<BusyStateMessage>,
        IHandle<ActivateScreenMessage>,
        IHandle<BringToFrontAfterLoginMessage>,
        IHandle<UserSettingsLoadedMessage>,
        IHandle<UserSettingsUpdatedMessage>,
        IHandle<LoadFileExplorerMessage>,
        IHandle<EnableAutoLockMessage>,
        IHandle<MinimizeApplicationBeforeAuthorizationMessage>,
        IHandle<ActivateForceUpdateScreen>,
        IHandle<LogoutBeginMessage>
    {
        /// <summary>
        /// Auto-lock timer whose Interval is set from the user's timeout in minutes; OnActivity
        /// restarts it on every mouse or keyboard input, so Tick, handled by OnInactivity, only
        /// fires after that many idle minutes.
        /// </summary>
        private readonly DispatcherTimer _activityTimer = new DispatcherTimer();
        private readonly IEventAggregator _eventAggregator;
        private readonly FileExplorerContainerViewModel _fileExplorerContainerViewModel;
        private readonly ICurrentContainer _currentContainer;
        private readonly LoadingViewModel _loadingViewModel;
        private readonly CurrentUser _currentUser;
        private readonly IMessageDialogService _messageDialogService;
        private readonly INavigator _navigator;
        private readonly IGlobalMessengerService _globalMessengerService;
        private readonly IProcessStartService _processStartService;
        private readonly ILockerDialogService _lockerDialogService;
        private readonly SettingsViewModel _settingsViewModel;
        private readonly ICloudApp _cloudApp;
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly ILockerLoaderService _lockerLoaderService;
        private readonly ILockerConvertManager _lockerConvertManager;
        private readonly IAuthenticationTrayGrpcService _authenticationService;
        private readonly IKeychainTrayGrpcService _keychainTrayGrpcService;
        private readonly ITrayAppStatusService _trayAppStatusService;
        private readonly IAuthEventsService _authEventsService;
        private readonly IAppLifecycleEventsService _appLifecycleEventsService;
        private readonly IFeedbackDisplayService _feedbackDisplayService;
        private readonly IToastNotificationService _toastNotificationService;
        private readonly IAuthScreenActivator _authScreenActivator;
        private readonly IFeatureToggleService _featureToggle;
        private readonly IDataCleanupGrpcService _dataCleanupGrpcService;
        private readonly ISessionControlService _sessionControlService;
        private readonly IForceUpdateActivatonService _forceUpdateActivatonService;
        private readonly IAuthChainGrpcService _authChainGrpcService;
        /// <summary>
        /// Screen handed back by DetermineNextItemToActivate when the active item closes, unless
        /// the master-password overlay is showing; the constructor sets it to the loading view
        /// model.
        /// </summary>
        private readonly Screen _fallBackScreen;
        private readonly IMelranexLogger _logger;
        /// <summary>
        /// Set by CurrentUser.UserChanged and cleared by the UserSettingsLoadedMessage handler, so
        /// the launch count rises once per user change and not on every later settings load.
        /// </summary>
        private bool _userChangedRecently;
        /// <summary>
        /// Recorded from each WindowCloseRequestedMessage; while true, CleanUpState skips the data
        /// cleanup and the client-close lifecycle event and only shuts down the cloud app and
        /// clears the clipboard.
        /// </summary>
        private bool _isCloseCalledFromSysTray;
        private bool _isBusy;
        private bool _isEnterMpActive;
        private bool _isForceUpdateActive;
        private bool _isAppExplicitlyFrozen;
        private bool _isFeedbackFormWindowActive;

        /// <summary>
        /// Stores the injected services, exposes the header bar, force-update, master-password,
        /// feedback and onboarding view models as properties for the view, and wires the event
        /// sources that feed the message flow.
        /// </summary>
        public ShellViewModel(
            IEventAggregator eventAggregator,
            HeaderBarViewModel headerBarViewModel,
            FileExplorerContainerViewModel fileExplorerContainerViewModel,
            ICurrentContainer currentContainer,
            EnterMasterPasswordViewModel enterMasterPasswordViewModel,
            LoadingViewModel loadingViewModel,
            CurrentUser currentUser,
            RecoveryViewModel recoveryViewModel,
            IMessageDialogService messageDialogService,
            INavigator navigator,
            IGlobalMessengerService globalMessengerService,
            IProcessStartService processStartService,
            ILockerDialogService lockerDialogService,
            SettingsViewModel settingsViewModel,
            FeedbackDialogContainerViewModel feedbackDialogContainerView,
            ICloudApp cloudApp,
            IUserSettingsManager userSettingsManager,
            ILockerLoaderService lockerLoaderService,
            ILockerConvertManager lockerConvertManager,
            IAuthenticationTrayGrpcService authenticationService,
            IKeychainTrayGrpcService keychainTrayGrpcService,
            ITrayAppStatusService trayAppStatusService,
            IAuthEventsService authEventsService,
            IAppLifecycleEventsService appLifecycleEventsService,
            IMelranexLogger logger,
            ForceUpdateContainerViewModel forceUpdateContainerViewModel,
            IFeedbackDisplayService feedbackDisplayService,
            IToastNotificationService toastNotificationService,
            IAuthScreenActivator authScreenActivator,
            OnboardingOverlayViewModel onboardingOverlayViewModel,
            IFeatureToggleService featureToggle,
            IDataCleanupGrpcService dataCleanupGrpcService,
            ISessionControlService sessionControlService,
            IForceUpdateActivatonService forceUpdateActivatonService,
            IAuthChainGrpcService authChainGrpcService)
        {
            _eventAggregator = eventAggregator;
            _fileExplorerContainerViewModel = fileExplorerContainerViewModel;
            _currentContainer = currentContainer;
            _loadingViewModel = loadingViewModel;
            _currentUser = currentUser;
            _messageDialogService = messageDialogService;
            _navigator = navigator;
            _globalMessengerService = globalMessengerService;
            _processStartService = processStartService;
            _lockerDialogService = lockerDialogService;
            _settingsViewModel = settingsViewModel;
            FeedbackDialogContainerView = feedbackDialogContainerView;
            _userSettingsManager = userSettingsManager;
            _lockerLoaderService = lockerLoaderService;
            _lockerConvertManager = lockerConvertManager;
            _authenticationService = authenticationService;
            _keychainTrayGrpcService = keychainTrayGrpcService;
            _cloudApp = cloudApp;
            _trayAppStatusService = trayAppStatusService;
            _authEventsService = authEventsService;
            _appLifecycleEventsService = appLifecycleEventsService;
            _logger = logger;
            _toastNotificationService = toastNotificationService;
            _authScreenActivator = authScreenActivator;
            _featureToggle = featureToggle;
            _dataCleanupGrpcService = dataCleanupGrpcService;
            _sessionControlService = sessionControlService;
            _forceUpdateActivatonService = forceUpdateActivatonService;
            _authChainGrpcService = authChainGrpcService;
            ForceUpdateContainerViewModel = forceUpdateContainerViewModel;
            _feedbackDisplayService = feedbackDisplayService;
            HeaderBar = headerBarViewModel;
            EnterMasterPasswordViewModel = enterMasterPasswordViewModel;
            OnboardingOverlayViewModel = onboardingOverlayViewModel;

            // Only these three screens start in Items; other screens reach the conductor through
            // ActivateItemAsync, for example settings or a screen carried by
            // ActivateScreenMessage.
            Items.AddRange(new Screen[]
            {
                _fileExplorerContainerViewModel,
                _loadingViewModel,
                recoveryViewModel
            });

            _fallBackScreen = _loadingViewModel;
            // Global messenger posts are relayed into the event aggregator, OS session locks can
            // lock the app, and user changes arm the launch-count logic.
            _globalMessengerService.GlobalMessagePosted += OnGlobalMessageReceived;
            SystemEvents.SessionSwitch += SystemSessionSwitch;
            _currentUser.UserChanged += OnUserChanged;
        }

        public bool IsBusy
        {
            get => _isBusy;
            // Caliburn's Set raises PropertyChanged only when the value actually changes, so
            // rebinding the view happens once per transition.
            set => Set(ref _isBusy, value);
        }

        /// <summary>
        /// True while the master-password overlay is shown; it stops the fallback screen from
        /// activating, suppresses the welcome screen and inactivity lock, and is the condition for
        /// starting the unlock animation.
        /// </summary>
        public bool IsEnterMpActive
        {
            get => _isEnterMpActive;
            set => Set(ref _isEnterMpActive, value);
        }

        /// <summary>
        /// Raised here only by ActivateForceUpdateScreen, which also clears IsEnterMpActive so the
        /// two overlays are not shown together.
        /// </summary>
        public bool IsForceUpdateActive
        {
            get => _isForceUpdateActive;
            set => Set(ref _isForceUpdateActive, value);
        }

        public bool IsAppExplicitlyFrozen
        {
            get => _isAppExplicitlyFrozen;
            set => Set(ref _isAppExplicitlyFrozen, value);
        }

        /// <summary>
        /// Set only when the file explorer is the active screen at the time of the request, and
        /// cleared by CloseFeedbackContainerMessage.
        /// </summary>
        public bool IsFeedbackFormWindowActive
        {
            get => _isFeedbackFormWindowActive;
            set => Set(ref _isFeedbackFormWindowActive, value);
        }

        /// <summary>
        /// Exposes the toast service's own collection, so the view sees notifications as the
        /// service adds or removes them.
        /// </summary>
        public ObservableCollection<IToastNotification> ToastNotifications => _toastNotificationService.Notifications;

        /// <summary>
        /// A pending locker action that OnUserPrepared runs once and clears; logout and a cancelled
        /// explorer-related dialog also clear it so a stale action is not replayed.
        /// </summary>
        public LockerInitializationAction NextActionArguments { get; internal set; }

        public HeaderBarViewModel HeaderBar { get; }

        public ForceUpdateContainerViewModel ForceUpdateContainerViewModel { get; }

        public EnterMasterPasswordViewModel EnterMasterPasswordViewModel { get; }

        public FeedbackDialogContainerViewModel FeedbackDialogContainerView { get; }

        public OnboardingOverlayViewModel OnboardingOverlayViewModel { get; }

        /// <summary>
        /// Recomputed on every read; WindowActivated and WindowDeactivated raise the change
        /// notification so bindings re-query it when focus moves between windows.
        /// </summary>
        public bool IsAnyModal => AnyModal();

        protected override async Task OnInitializeAsync(CancellationToken cancellationToken)
        {
            // Subscribing here rather than in the constructor means message handlers start once
            // Caliburn initializes the shell, and they run on whichever thread published the
            // message.
            _eventAggregator.SubscribeOnPublishedThread(this);

            await _authScreenActivator.ActivateSettingUpAppScreen();
        }

        /// <summary>
        /// Runs the initialization on the thread pool so the caller is not blocked; TryInitialize
        /// logs every exception, so the returned task does not fault.
        /// </summary>
        public async Task Initialize(LockerInitializationAction lockerAction)
        {
            await Task.Run(async () =>
            {
                await TryInitialize(lockerAction);
            });
        }

        /// <summary>
        /// Stops when TryActivateForceUpdate returns false, meaning force update has taken over, or
        /// when no user is authenticated; only then does it act on the locker action.
        /// </summary>
        private async Task TryInitialize(LockerInitializationAction lockerAction)
        {
            try
            {
                if (!_forceUpdateActivatonService.TryActivateForceUpdate())
                {
                    return;
                }

                if (!_currentUser.IsAuthenticated)
                {
                    return;
                }

                await InitializeContainer(lockerAction);
            }
            catch (Exception ex)
            {
                _logger.Error("Initialization error", ex);
            }
        }

        /// <summary>
        /// Chooses the container setup from the action kind; any LockerAction value not listed here
        /// leaves the container untouched.
        /// </summary>
        private async Task InitializeContainer(LockerInitializationAction lockerAction)
        {
            switch (lockerAction.Action)
            {
                case LockerAction.Default:
                    await _currentContainer.InitializeDefault(lockerAction.Source);
                    break;
                case LockerAction.OpenExisting:
                    await _currentContainer.InitializeWithExisting(lockerAction.Path, lockerAction.Source);
                    break;
                case LockerAction.ConvertToLocker:
                    // The locker path is built next to the source: for a source whose directory is
                    // D:\Work and whose name without extension is Projects, the combined path is
                    // D:\Work\Projects, which is passed to LockerContainer to derive the final
                    // locker path.
                    var sourceFileInformation = SystemBase.IO.FileInfo(lockerAction.Path);
                    var lockerPath = new LockerContainer(
                        SystemBase.IO.PathCombine(
                            new[] { sourceFileInformation.DirectoryName, sourceFileInformation.NameWithoutExtension }
                        )
                    ).Path;

                    await _lockerConvertManager.InitFolderToLockerConversion(sourceFileInformation.OriginalPath, lockerPath);

                    break;
            }
        }

        /// <summary>
        /// Runs on every deactivation, not only when close is true: after the base conductor
        /// deactivates, it tells listeners the app is closing and then performs the shared cleanup.
        /// </summary>
        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            await base.OnDeactivateAsync(close, cancellationToken);

            await _eventAggregator.PublishOnUIThreadAsync(new ApplicationIsClosingMessage(), cancellationToken);

            await CleanUpState();
        }

        /// <summary>
        /// Publishes only chorded keys: Ctrl+S or Ctrl+Shift+S are published, while a plain key or
        /// one with Shift alone is ignored, which keeps normal typing out of the hotkey handlers.
        /// </summary>
        public async Task HotkeyPressed(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers != ModifierKeys.None && Keyboard.Modifiers != ModifierKeys.Shift)
            {
                await _eventAggregator.PublishOnUIThreadAsync(new HotKeyPressedMessage(e.Key, Keyboard.Modifiers));
            }
        }

        /// <summary>
        /// These window helpers do nothing until a ShellView is attached, so calls made before the
        /// view loads are silently skipped.
        /// </summary>
        public void ShowActiveWindow(bool onlyIfActive = false, bool shouldRestore = false)
        {
            if (GetView() is ShellView view)
            {
                view.ShowActiveWindow(onlyIfActive, shouldRestore);
            }
        }

        public void BringToFront()
        {
            if (GetView() is ShellView view)
            {
                view.BringToFront();
            }
        }

        public void Minimize()
        {
            if (GetView() is ShellView view)
            {
                view.Minimize();
            }
        }

        public Task HandleAsync(ShowEnterMasterPasswordScreenMessage message, CancellationToken cancellationToken)
        {
            return ActivateEnterMp();
        }

        public Task HandleAsync(ContainerReadyToInitializeMessage message, CancellationToken cancellationToken)
        {
            return OnUserPrepared();
        }

        /// <summary>
        /// Returns to the explorer, restarts the pending-notification timer that ActivateItemAsync
        /// disables on other screens, and, when a container is mounted, navigates to its decrypted
        /// root using the container name as title.
        /// </summary>
        public async Task HandleAsync(BackToExplorerMessage message, CancellationToken cancellationToken)
        {
            await ActivateItemAsync(_fileExplorerContainerViewModel, cancellationToken);
            _toastNotificationService.StartPendingNotificationTimer();

            if (_currentContainer.HasValue && _currentContainer.Value.IsMounted)
                _navigator.Navigate(new Folder(_currentContainer.Value.DecryptedPath), _currentContainer.Value.Name);
        }

        public Task HandleAsync(ShowCreateMasterPasswordScreen message, CancellationToken cancellationToken)
        {
            return _authScreenActivator.ActivateCreateMasterPasswordScreen();
        }

        /// <summary>
        /// With a mounted container the explorer is simply reactivated; otherwise the current
        /// container is reset to a LockerContainer built from an empty path and the locker loader
        /// is started again.
        /// </summary>
        public async Task HandleAsync(ReturnToLastScreenMessage message, CancellationToken cancellationToken)
        {
            if (_currentContainer.HasValue && _currentContainer.Value.IsMounted)
            {
                await LoadFileExplorer();
            }
            else
            {
                _currentContainer.Initialize(new LockerContainer(string.Empty));
                _lockerLoaderService.LoadLocker();
            }
        }

        /// <summary>
        /// Runs after the user is ready: any pending locker action is taken and cleared before
        /// awaiting, so a second call arriving meanwhile cannot run it again; then the locker
        /// loads, the method waits out the unlock animation, and only afterwards onboarding and
        /// automatic feedback forms may appear.
        /// </summary>
        private async Task OnUserPrepared()
        {
            if (NextActionArguments != null)
            {
                var lockerAction = NextActionArguments;
                NextActionArguments = null;
                await Initialize(lockerAction);
            }

            await _lockerLoaderService.LoadLocker(true);

            await Task.Delay(Constants.MpUnlockAnimationTime);

            await PerformOnboardingCheck();

            await _feedbackDisplayService.HandleAutomaticFeedbackForms();
        }

        /// <summary>
        /// The welcome screen is shown only when onboarding is not marked as passed and the
        /// master-password overlay is not in front of it.
        /// </summary>
        private async Task PerformOnboardingCheck()
        {
            if (!_userSettingsManager.GetIsOnboardingPassed() && !IsEnterMpActive)
            {
                await _lockerDialogService.ShowWelcomeScreen();
            }
        }

        private Task LoadFileExplorer() => ActivateItemAsync(_fileExplorerContainerViewModel);

        /// <summary>
        /// Loading a locker starts the unlock animation only while the master-password overlay is
        /// up; otherwise nothing is published.
        /// </summary>
        public Task HandleAsync(LockerLoadedMessage message, CancellationToken cancellationToken) => StartUnlockAnimation();

        public Task HandleAsync(WindowCloseRequestedMessage message, CancellationToken cancellationToken)
        {
            // The flag must be stored before closing because CleanUpState, called during the
            // close, reads it.
            _isCloseCalledFromSysTray = message.IsCalledFromSysTray;
            return CloseCurrentWindow();
        }

        public Task HandleAsync(BringToFrontMessage message, CancellationToken cancellationToken)
        {
            ShowActiveWindow(message.OnyIfActive);
            return Task.CompletedTask;
        }

        public Task HandleAsync(BringToFrontAfterLoginMessage message, CancellationToken cancellationToken)
        {
            BringToFront();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Cleans up first, then asks Caliburn to close the shell; closing deactivates the shell,
        /// which also reaches OnDeactivateAsync.
        /// </summary>
        private async Task CloseCurrentWindow()
        {
            await CleanUpState();
            await TryCloseAsync();
        }

        /// <summary>
        /// Unless the close came from the system tray, synced data cleanup and the client-close
        /// lifecycle event run; the cloud app is shut down in both cases and the clipboard-clearing
        /// message is the awaited result.
        /// </summary>
        private Task CleanUpState()
        {
            if (!_isCloseCalledFromSysTray)
            {
                _dataCleanupGrpcService.CleanUpIfSynced();
                _appLifecycleEventsService.ApplicationCloseClient();
            }

            _cloudApp?.Shutdown();

            return _eventAggregator.PublishOnUIThreadAsync(new ClearClipboardMessage());
        }

        /// <summary>
        /// Shuts down the whole WPF application, ending every window rather than only this shell.
        /// </summary>
        private void CloseAllWindows()
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// The flag is set before closing the active item on purpose: DetermineNextItemToActivate
        /// then returns null, so no screen replaces it and only the master-password overlay
        /// remains. Nothing happens when force update has taken over.
        /// </summary>
        private async Task ActivateEnterMp()
        {
            if (!_forceUpdateActivatonService.TryActivateForceUpdate())
            {
                return;
            }

            IsEnterMpActive = true;
            _authEventsService.MasterPasswordEntryScreen();
            await this.CloseItemAsync(ActiveItem);
        }

        /// <summary>
        /// Hides the overlay, cancels any pending idle unmount of the container and announces that
        /// the app is unlocked.
        /// </summary>
        private async Task HideEnterMpScreen()
        {
            IsEnterMpActive = false;
            _currentContainer.CancelTryUnmountIfIdle();
            await _eventAggregator.PublishOnUIThreadAsync(new ApplicationUnlockedMessage());
        }

        private async Task StartUnlockAnimation()
        {
            if (IsEnterMpActive)
            {
                await _eventAggregator.PublishOnUIThreadAsync(new StartUnlockAnimationMessage());
            }
        }

        /// <summary>
        /// Event handlers cannot return a task, so this is async void; it re-publishes each global
        /// message on the UI thread so aggregator handlers can touch the view.
        /// </summary>
        private async void OnGlobalMessageReceived(object sender, GlobalMessageEventArgs e)
        {
            await _eventAggregator.PublishOnUIThreadAsync(e.Message);
        }

        /// <summary>
        /// Skips unauthenticated users, brings the window forward, then asks the authentication
        /// service to confirm the session before marking multi-factor authentication as enabled in
        /// settings.
        /// </summary>
        public async Task UpdateMfaStatus()
        {
            if (_currentUser?.IsAuthenticated != true)
            {
                return;
            }

            (GetView() as ShellView)?.BringToFront();

            if (!await _authenticationService.VerifyUserAuthenticated())
            {
                return;
            }

            _settingsViewModel.UpdateMultiFactorAuthenticationStatus(true);
        }

        public void WindowActivated(object sender, EventArgs e)
        {
            NotifyOfPropertyChange("IsAnyModal");
        }

        public void WindowDeactivated(object sender, EventArgs e)
        {
            NotifyOfPropertyChange("IsAnyModal");
        }

        /// <summary>
        /// Looks only at windows owned by the main window: with no main window or no owned windows
        /// the answer is false, otherwise true as soon as one owned window is shown as a dialog.
        /// </summary>
        private static bool AnyModal()
        {
            if (Application.Current.MainWindow == null)
            {
                return false;
            }

            var ownedWindows = Application.Current.MainWindow.OwnedWindows;

            if (ownedWindows.Count < 1)
            {
                return false;
            }

            try
            {
                if (ownedWindows.Cast<Window>().Any(IsModal))
                {
                    return true;
                }
            }
            catch (NullReferenceException ex)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// WPF exposes no public flag for ShowDialog, so this reads Window's non-public
        /// _showingAsDialog field by reflection; if that field cannot be found the window is
        /// treated as not modal.
        /// </summary>
        private static bool IsModal(Window window)
        {
            var showingAsDialogField = typeof(Window).GetField("_showingAsDialog", BindingFlags.NonPublic | BindingFlags.Instance);
            if (showingAsDialogField == null)
            {
                return false;
            }

            return (bool)showingAsDialogField.GetValue(window);
        }

        /// <summary>
        /// Opens Windows Explorer at the message's locker path, or at the current container's
        /// location when none is given; any failure is logged and shown to the user, and the
        /// handler still completes normally.
        /// </summary>
        public Task HandleAsync(ShowInExplorerMessage message, CancellationToken cancellationToken)
        {
            try
            {
                var fileExplorerPath = Environment.GetFolderPath(Environment.SpecialFolder.Windows);

                if (string.IsNullOrEmpty(fileExplorerPath))
                {
                    // Used only when the system Windows folder cannot be resolved, so explorer.exe
                    // is still looked up in a fixed folder.
                    fileExplorerPath = @"C:\Windows";
                }

                ProcessStartHelper.StartProcess(Path.Combine(fileExplorerPath, "explorer.exe"), message.LockerPath ?? _currentContainer.Value.LockerLocation, true);
            }
            catch (Exception e)
            {
                _logger.Error($"Failed to open path in file explorer", e);
                _messageDialogService.ShowErrorMessage(e.Message);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Shows the window and the busy state first, then initializes the container, announces
        /// where the locker came from and loads it before clearing the busy flag.
        /// </summary>
        public async Task SetActiveLocker(LockerContainer lockerContainer, LockerSource source)
        {
            ShowActiveWindow();
            IsBusy = true;
            await Task.Delay(10); // We need to wait a bit so the view gets rendered(locker loading message appears)
            _currentContainer.Initialize(lockerContainer);
            await _eventAggregator.PublishOnUIThreadAsync(new LockerInitializedFromSourceMessage(source));
            await _lockerLoaderService.LoadLocker();
            IsBusy = false;
        }

        /// <summary>
        /// A deferred restart leaves the app running; otherwise the app marks a restart, asks the
        /// tray app to restart, and shuts down.
        /// </summary>
        public async Task HandleAsync(UpdateInstalledMessage message, CancellationToken cancellationToken)
        {
            if (message.RestartDeferred)
            {
                return;
            }

            MelranexApp.ActiveInstance.DoRequestRestart();
            await _trayAppStatusService.RequestRestart();
            CloseAllWindows();
        }

        /// <summary>
        /// Without a host reload the app just shuts down; with one, the restart requests are issued
        /// first.
        /// </summary>
        public async Task HandleAsync(ApplicationCloseRequestedMessage message, CancellationToken cancellationToken)
        {
            if (message.ReloadFromHost)
            {
                // when the app loads from the host any change in settings, it will restart the host.
                MelranexApp.ActiveInstance.DoRequestRestart();
                await _trayAppStatusService.RequestRestart();
            }

            CloseAllWindows();
        }

        /// <summary>
        /// Locks only on an OS session lock and only after the auth chain is completed; because of
        /// the short-circuit the gRPC check runs for lock events only.
        /// </summary>
        private async void SystemSessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            var shouldLock = e.Reason == SessionSwitchReason.SessionLock && await _authChainGrpcService.IsAuthChainCompleted();

            if (shouldLock)
            {
                await LockWindow();
            }
        }

        /// <summary>
        /// Returns early when the main app is already locked; otherwise open dialogs and owned
        /// windows are closed and header actions cleared before the session control service locks
        /// the user.
        /// </summary>
        private async Task LockWindow()
        {
            if (SettingsManager.IsMainAppLocked)
            {
                return;
            }

            DialogCloser.CloseDialog();
            CloseOwnedWindows();
            HeaderBar.ClearActions();

            await _sessionControlService.LockUser();
        }

        /// <summary>
        /// Every owned window is closed except the progress bar view, so an operation's progress
        /// stays visible while the app locks.
        /// </summary>
        private void CloseOwnedWindows()
        {
            var view = GetView() as ShellView;

            if (view == null)
            {
                return;
            }

            foreach (var ownedWindow in view.OwnedWindows)
            {
                if (ownedWindow is Window window && !(ownedWindow is ProgressBarView))
                {
                    window.Close();
                }
            }
        }

        /// <summary>
        /// Stops the timer and removes both handlers; the input hook is removed on the application
        /// dispatcher's thread so it reaches the same InputManager that EnableAutoLock subscribed
        /// on. Errors are only logged.
        /// </summary>
        private void DisableAutoLock()
        {
            try
            {
                _activityTimer.IsEnabled = false;
                _activityTimer.Tick -= OnInactivity;

                var dispatcher = Application.Current.Dispatcher;

                if (!dispatcher.CheckAccess())
                {
                    dispatcher.Invoke(() => InputManager.Current.PreProcessInput -= OnActivity);
                }
                else
                {
                    InputManager.Current.PreProcessInput -= OnActivity;
                }
            }
            catch (Exception ex)
            {
                _logger.Info("Error while disabling autolock: " + ex.Message);
            }
        }

        /// <summary>
        /// For lockMinutes of 5 the interval becomes five minutes; removing each handler before
        /// adding it keeps repeated calls from attaching duplicates, and the input hook is attached
        /// synchronously on the dispatcher at Send priority.
        /// </summary>
        private void EnableAutoLock(int lockMinutes)
        {
            try
            {
                _activityTimer.Interval = TimeSpan.FromMinutes(lockMinutes);
                _activityTimer.IsEnabled = true;
                _activityTimer.Tick -= OnInactivity;
                _activityTimer.Tick += OnInactivity;

                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    InputManager.Current.PreProcessInput -= OnActivity;
                    InputManager.Current.PreProcessInput += OnActivity;
                }, DispatcherPriority.Send);
            }
            catch (Exception ex)
            {
                _logger.Error("Error while enabling autolock", ex);
            }
        }

        /// <summary>
        /// A timeout of zero or less turns auto-lock off; any positive number of minutes enables it
        /// with that interval.
        /// </summary>
        private void EnableAutoLockIfSet()
        {
            var lockMinutes = _userSettingsManager.GetAutoLockTimeoutMinutes();

            if (lockMinutes <= 0)
            {
                DisableAutoLock();
                return;
            }

            EnableAutoLock(lockMinutes);
        }

        /// <summary>
        /// Only mouse and keyboard input count as activity; Stop followed by Start restarts the
        /// countdown from the full interval.
        /// </summary>
        private void OnActivity(object sender, PreProcessInputEventArgs e)
        {
            var eventArgs = e.StagingItem.Input;

            if (!(eventArgs is MouseEventArgs) && !(eventArgs is KeyboardEventArgs))
            {
                return;
            }

            _activityTimer.Stop();
            _activityTimer.Start();
        }

        /// <summary>
        /// An authenticated user with the keychain set is locked out, unless the master-password
        /// overlay is already up or a started process is still running; an authenticated user
        /// without the keychain set is logged out instead.
        /// </summary>
        private async void OnInactivity(object sender, EventArgs e)
        {
            var authChainCompleted = await _keychainTrayGrpcService.IsKeyChainSet();

            if (_currentUser.IsAuthenticated && authChainCompleted && !IsEnterMpActive && !_processStartService.AnyRunning())
            {
                _logger.Info("The app is inactive, initiating lock.");
                await LockWindow();
            }
            else if (_currentUser.IsAuthenticated && !authChainCompleted)
            {
                await _eventAggregator.PublishOnUIThreadAsync(new LogoutRequestedMessage());
            }
        }

        /// <summary>
        /// Acts only right after a user change and once settings are loaded; the launch count rises
        /// only when automatic feedback is enabled, and the flag is cleared either way.
        /// </summary>
        public async Task HandleAsync(UserSettingsLoadedMessage message, CancellationToken cancellationToken)
        {
            if (!_userChangedRecently ||
                !_userSettingsManager.AreSettingsLoaded())
            {
                return;
            }

            if (await _featureToggle.IsAutomaticFeedbackEnabled())
            {
                _userSettingsManager.IncreaseLaunchCount(true);
            }

            _userChangedRecently = false;
        }

        private void OnUserChanged(object sender, EventArgs e)
        {
            _userChangedRecently = true;
        }

        public Task HandleAsync(ShowSettingsMessage message, CancellationToken cancellationToken)
        {
            return ActivateItemAsync(_settingsViewModel, cancellationToken);
        }

        /// <summary>
        /// Only the four explorer-related dialogs are considered: when one of them is cancelled,
        /// the pending locker action is dropped and the explorer is shown again; any other dialog
        /// or result leaves the current screen alone.
        /// </summary>
        public async Task HandleAsync(DialogWindowClosedMessage message, CancellationToken cancellationToken)
        {
            var needsFileExplorer = (message.DialogType == DialogType.AddFilesOrFolders
                                     || message.DialogType == DialogType.NewLocker
                                     || message.DialogType == DialogType.SharedWithMe
                                     || message.DialogType == DialogType.NewLockerDefaultPath);

            var dialogWasCancelled = message.DialogResult.IsCancelResult();

            if (needsFileExplorer && dialogWasCancelled)
            {
                NextActionArguments = null;
                await LoadFileExplorer();
            }
        }

        public Task HandleAsync(CloseEnterMpViewModelMessage message, CancellationToken cancellationToken)
        {
            return HideEnterMpScreen();
        }

        public Task HandleAsync(ActivateFeedbackDialogMessage message, CancellationToken cancellationToken)
        {
            // The feedback form opens only over the file explorer; a request arriving on any other
            // screen is ignored.
            if (ActiveItem != _fileExplorerContainerViewModel)
            {
                return Task.CompletedTask;
            }

            IsFeedbackFormWindowActive = true;

            return Task.CompletedTask;
        }

        public Task HandleAsync(CloseFeedbackContainerMessage message, CancellationToken cancellationToken)
        {
            IsFeedbackFormWindowActive = false;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Hides the splash once a screen was already active and disables the toast timer when
        /// leaving a screen other than the explorer; if force update has taken over, activation is
        /// skipped, otherwise the cloud app is initialized before the base conductor switches
        /// screens.
        /// </summary>
        public override Task ActivateItemAsync(Screen item, CancellationToken cancellationToken = default)
        {
            if (ActiveItem != null)
            {
                MelranexApp.ActiveInstance?.HideSplash();
            }

            if (ActiveItem != _fileExplorerContainerViewModel)
            {
                _toastNotificationService.DisableToastTimer();
            }

            if (!_forceUpdateActivatonService.TryActivateForceUpdate())
            {
                _logger.Debug("Skipping screen because force update is active");

                return Task.CompletedTask;
            }

            _cloudApp.Initialize();

            return base.ActivateItemAsync(item, cancellationToken);
        }

        /// <summary>
        /// Called when the active item closes: with the master-password overlay up nothing is
        /// activated, otherwise the fallback screen is preferred over Caliburn's default neighbour
        /// selection.
        /// </summary>
        protected override Screen DetermineNextItemToActivate(IList<Screen> list, int lastIndex)
        {
            if (IsEnterMpActive)
            {
                return null;
            }

            if (_fallBackScreen != null)
            {
                return _fallBackScreen;
            }

            return base.DetermineNextItemToActivate(list, lastIndex);
        }

        public Task HandleAsync(BusyStateMessage message, CancellationToken cancellationToken)
        {
            IsBusy = message.IsBusy;
            return Task.CompletedTask;
        }

        public Task HandleAsync(ActivateScreenMessage message, CancellationToken cancellationToken)
        {
            // A screen not yet conducted is added first, so any screen can be activated by
            // message.
            if (!Items.Contains(message.ScreenToActivate))
            {
                Items.Add(message.ScreenToActivate);
            }

            return ActivateItemAsync(message.ScreenToActivate, cancellationToken);
        }

        /// <summary>
        /// Unlocks the main app, resets onboarding to not passed and reruns the user-ready
        /// sequence, which then shows the welcome screen unless the master-password overlay is up.
        /// </summary>
        public async Task HandleAsync(OrganizationInvitesProcessed message, CancellationToken cancellationToken)
        {
            SettingsManager.IsMainAppLocked = false;
            _userSettingsManager.SetIsOnboardingPassed(false, true);
            await OnUserPrepared();
        }

        /// <summary>
        /// Records the user-initiated lock and goes through the same LockWindow path as the
        /// inactivity and session locks.
        /// </summary>
        public Task LockButtonClicked()
        {
            _logger.Info("Initiated application lock by the user.");

            _authEventsService.LockButtonClick();

            return LockWindow();
        }

        public Task HandleAsync(UserSettingsUpdatedMessage message, CancellationToken cancellationToken)
        {
            // Re-reads the timeout after every settings change, so lowering it to zero disables
            // auto-lock immediately.
            EnableAutoLockIfSet();
            return Task.CompletedTask;
        }

        public Task HandleAsync(LoadFileExplorerMessage message, CancellationToken cancellationToken)
        {
            return LoadFileExplorer();
        }

        public Task HandleAsync(EnableAutoLockMessage message, CancellationToken cancellationToken)
        {
            EnableAutoLockIfSet();
            return Task.CompletedTask;
        }

        public Task HandleAsync(MinimizeApplicationBeforeAuthorizationMessage message, CancellationToken cancellationToken)
        {
            Minimize();
            return Task.CompletedTask;
        }

        public Task HandleAsync(ActivateForceUpdateScreen message, CancellationToken cancellationToken)
        {
            // Clears the master-password overlay before raising force update so only the update
            // screen is shown.
            IsEnterMpActive = false;
            IsForceUpdateActive = true;
            return Task.CompletedTask;
        }

        public Task HandleAsync(LogoutBeginMessage message, CancellationToken cancellationToken)
        {
            // Drops any pending locker action so a later user does not inherit it.
            NextActionArguments = null;
            return Task.CompletedTask;
        }
    }
}
