/*
 * Runs the application's startup sequence. Local initialization comes first, followed by the
 * online path, or, when offline, a wait for the first connection before running that same path.
 * The online path synchronizes updater, feature config and server time together. When an update is
 * forced it diverts to the forced-update flow or to a V3 restart; otherwise it authenticates,
 * starts listening for later launches and lets the launch flags decide what to show.
 * Certificate-pinning failures move the app to the outdated state, and other failures go through
 * the damaged-install check.
 */
using System.Net.Http;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Logging;
using EvriLix.Resources;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;
using FeatureConfig.Abstractions;

namespace EvriLix.App;

internal class StartupChain : IStartupChain
{
    private readonly IExceptionHandler<StartupChain> _exceptionHandler;
    private readonly IBugsnagErrorLogger _bugsnagLogger;
    private readonly IBackgroundUpdateChecker _backgroundUpdateChecker;
    private readonly IServerTimeService _serverTimeService;
    private readonly IServerTimeServiceV4 _serverTimeServiceV4;
    private readonly IConnectivityChecker _connectionChecker;
    private readonly IConnectivityManager _connectivityManager;
    private readonly IUpdaterServiceClient _updaterServiceClient;
    private readonly IWindowsToastNotifier _windowsToastNotifier;
    private readonly IWindowsToastManager _windowsToastManager;
    private readonly IUserNotificationService _userNotificationService;
    private readonly IApplicationStateManager _appStateManager;
    private readonly ILaunchFlags _launchFlags;
    private readonly IStartupAuthHandler _startupAuthHandler;
    private readonly IMainWindowService _mainWindowService;
    private readonly IAppSettingsLoader _appSettingsLoader;
    private readonly ILaunchArgsWatcher _launchArgsWatcher;
    private readonly IFeatureConfig _featureConfig;
    private readonly ICrashDumpReporter _crashDumpReporter;
    private readonly ILogger<StartupChain> _logger;
    private readonly IMediator _mediator;
    private readonly ISodium _sodium;
    private readonly IAppSettingsRepository _appSettingsRepository;
    private readonly IAppRestarter _appRestarter;
    private readonly LogCleanupService _logCleanupService;
    private readonly IActivityLog _activityLog;
    private readonly IRalveRiaTokenSynchronizer _ralveRiaTokenSynchronizer;
    private readonly IRalveRiaNetworkChangeRelay _networkChangeRelay;

    public StartupChain(
        IBugsnagErrorLogger bugsnagLogger,
        IExceptionHandler<StartupChain> exceptionHandler,
        IBackgroundUpdateChecker backgroundUpdateChecker,
        IUpdaterServiceClient updaterServiceClient,
        IWindowsToastNotifier windowsToastNotifier,
        IWindowsToastManager windowsToastManager,
        IUserNotificationService userNotificationService,
        IApplicationStateManager appStateManager,
        ILaunchFlags launchFlags,
        IStartupAuthHandler startupAuthHandler,
        IMainWindowService mainWindowService,
        IAppSettingsLoader appSettingsLoader,
        ILaunchArgsWatcher launchArgsWatcher,
        ICrashDumpReporter crashDumpReporter,
        IFeatureConfig featureConfig,
        ILogger<StartupChain> logger,
        IMediator mediator,
        ISodium sodium,
        IServerTimeService serverTimeService,
        IServerTimeServiceV4 serverTimeServiceV4,
        IConnectivityChecker connectionChecker,
        IConnectivityManager connectivityManager,
        IAppSettingsRepository appSettingsRepository,
        IAppRestarter appRestarter,
        LogCleanupService logCleanupService,
        IActivityLog activityLog,
        IRalveRiaTokenSynchronizer ralveRiaTokenSynchronizer,
        IRalveRiaNetworkChangeRelay networkChangeRelay)
    {
        _bugsnagLogger = bugsnagLogger;
        _backgroundUpdateChecker = backgroundUpdateChecker;
        _updaterServiceClient = updaterServiceClient;
        _windowsToastNotifier = windowsToastNotifier;
        _windowsToastManager = windowsToastManager;
        _userNotificationService = userNotificationService;
        _launchFlags = launchFlags;
        _startupAuthHandler = startupAuthHandler;
        _mainWindowService = mainWindowService;
        _appSettingsLoader = appSettingsLoader;
        _launchArgsWatcher = launchArgsWatcher;
        _crashDumpReporter = crashDumpReporter;
        _exceptionHandler = exceptionHandler;
        _appStateManager = appStateManager;
        _featureConfig = featureConfig;
        _mediator = mediator;
        _logger = logger;
        _sodium = sodium;
        _serverTimeService = serverTimeService;
        _serverTimeServiceV4 = serverTimeServiceV4;
        _connectionChecker = connectionChecker;
        _connectivityManager = connectivityManager;
        _appSettingsRepository = appSettingsRepository;
        _appRestarter = appRestarter;
        _logCleanupService = logCleanupService;
        _activityLog = activityLog;
        _ralveRiaTokenSynchronizer = ralveRiaTokenSynchronizer;
        _networkChangeRelay = networkChangeRelay;
    }

    public async Task Init()
    {
        _logger.LogInformation("Starting startup chain.");
        try
        {
            // Fire-and-forget on the thread pool; BackgroundInit catches its own exceptions, and
            // nothing below waits for it.
            _ = Task.Run(BackgroundInit);
            // Started before the connection check, so both run even when the app starts offline.
            _ralveRiaTokenSynchronizer.Start();
            _activityLog.Start();

            string version = _sodium.Init();
            _logger.LogInformation("Initialized Sodium, version: {Version}", version);
            await _appSettingsLoader.InitializeSettings();

            // Checked once, without cancellation; the result picks the offline or the online
            // branch below.
            bool hasConnection = _connectionChecker.HasConnection(CancellationToken.None);
            
            // Migration mode with no internet — V4 cannot operate, switch
            // back to V3 so the user gets a working app and gets re-prompted
            // to migrate next time they have internet.
            if (!hasConnection && AppModeReader.GetAppMode() == AppRuntimeMode.Migration)
            {
                _logger.LogInformation("Migration mode with no internet — switching to V3");
                await _appSettingsRepository.SetAppRuntimeMode(AppRuntimeMode.V3);
                // Returns right after asking for the restart, so the window is never initialized
                // in this process.
                _appRestarter.RequestRestart();
                return;
            }

            // Initialized before the branch so the offline path can show it at once; the online
            // path shows it later only when no launch flag takes over.
            _mainWindowService.InitializeWindow();

            if (!hasConnection)
            {
                _logger.LogInformation("No internet connection, waiting for connectivity.");
                _mainWindowService.ShowWindow();
                // Published before subscribing, so the window carries the generic error until a
                // connection arrives.
                await _mediator.Publish(new AuthenticationErrorMessage
                {
                    ErrorMessage = Translations.GenericErrorText,
                    PublishStrategy = PublishStrategy.ParallelWhenAll,
                });
                SubscribeToConnectivity();
            }
            else
            {
                await RunOnlineStartup(true);
            }
        }
        catch (Exception ex) when (ContainsCertificatePinningFailure(ex))
        {
            await HandleCertificatePinningFailure(ex, showWindow: true);
        }
        catch (Exception ex)
        {
            await HandleStartupFailure(ex);
        }
    }

    private async Task HandleStartupFailure(Exception ex)
    {
        // An exception not reported as a damaged install is handled as critical and nothing is
        // published; otherwise it is logged as an error and the application is asked to close.
        if (!Program.TryReportDamagedInstall(ex))
        {
            _exceptionHandler.HandleAsCritical(ex);
            return;
        }

        _exceptionHandler.HandleAsError(ex, "Startup failed on a file that will not load.");
        await _mediator.Publish(new CloseApplicationMessage());
    }

    private async Task HandleCertificatePinningFailure(Exception ex, bool showWindow)
    {
        _logger.LogError(ex, "Certificate pinning failure during startup. Application version is likely outdated.");

        await _appStateManager.ChangeStateWhenAll(AppState.OutdatedApp);

        // Init always passes true, while RunOnlineStartup passes freshLaunch, so a failure after
        // reconnecting changes the state without re-initializing or opening the window.
        if (showWindow)
        {
            _mainWindowService.InitializeWindow();
            _mainWindowService.ShowWindow();
        }
    }

    private void SubscribeToConnectivity()
    {
        _logger.LogInformation("Waiting for connectivity to run on-connected startup chain.");

        // Only the first true value runs the online chain: Take(1) completes the stream
        // afterwards, so a later disconnect and reconnect does not run it again, and Drop ignores
        // values that arrive while it runs.
        _connectivityManager.ConnectionState
            .Where(hasConnection => hasConnection)
            .Take(1)
            .SelectAwait(async (_, _) =>
            {
                await RunOnlineStartup(false);
            }, AwaitOperation.Drop)
            .SubscribeHandled(_exceptionHandler);
    }

    private async Task RunOnlineStartup(bool freshLaunch)
    {
        try
        {
            // On the reconnect path the argument listener attaches before any network work; on a
            // fresh launch it attaches only after Authenticate further down.
            if (!freshLaunch)
            {
                _logger.LogInformation("Attaching argument listener.");
                _launchArgsWatcher.StartWatching();
            }

            _logger.LogInformation("Starting ralveria network-change relay.");
            _networkChangeRelay.Start();

            // The three tasks start together and are awaited as a group; await rethrows only the
            // first failure, which the catch filters below then inspect.
            var updaterTask = _updaterServiceClient.InitializeSessionNoThrow();
            var featureConfigTask = _featureConfig.Synchronize();
            var serverTimeTask = _serverTimeService.InitializeServerTime();
            _logger.LogInformation("Initializing server time, updater and feature config.");
            await Task.WhenAll(updaterTask, featureConfigTask, serverTimeTask);

            // A forced update returns before toast setup, authentication and the launch-flag
            // checks, so on a fresh launch the argument listener is never attached.
            if (await _featureConfig.GetUpdateIsForcedFlag())
            {
                // Only a fresh launch in Migration mode is redirected, switching to V3 and
                // restarting so that the forced-update screen comes from the V3 app.
                if (freshLaunch && AppModeReader.GetAppMode() == AppRuntimeMode.Migration)
                {
                    _logger.LogInformation("Forced update required in Migration mode — switching to V3 to show forced-update screen");
                    await _appSettingsRepository.SetAppRuntimeMode(AppRuntimeMode.V3);
                    _appRestarter.RequestRestart();
                    return;
                }

                // Forced-update check
                await HandleForcedUpdateFlow(freshLaunch);
                return;
            }

            _logger.LogInformation("Initializing toast notifications.");
            _windowsToastManager.InitializeToastManager();
            _userNotificationService.Init();

            _logger.LogInformation("Authenticating.");
            await _startupAuthHandler.Authenticate();

            // After cold launch chain, we attach to receive all
            // subsequent ones from the process listener.
            if (freshLaunch)
            {
                _logger.LogInformation("Attaching argument listener.");
                _launchArgsWatcher.StartWatching();
            }

            // A clock that is out of sync only changes the app state; startup carries on with the
            // steps below.
            if (!_serverTimeServiceV4.IsTimeInSyncWithTheServer()) await _appStateManager.ChangeStateWhenAll(AppState.WrongSystemTime);

            // A post-update launch shows the success toast and starts the update check, then
            // returns, so crash notifications and the main window are skipped even on a fresh
            // launch.
            if (_launchFlags.IsPostUpdate)
            {
                _logger.LogInformation("Launched post force-update.");
                _windowsToastNotifier.ShowUpdateSuccessToast();

                _logger.LogInformation("Initializing check for background update.");
                _backgroundUpdateChecker.InitializeCheck();

                return;
            }

            // Only one outcome is chosen: out-of-memory wins over crash, and either one replaces
            // showing the window, so a fresh launch after a crash starts with just a toast.
            if (_launchFlags.IsPostOutOfMemory)
            {
                _logger.LogInformation("Launched post out-of-memory crash, showing notification.");
                _windowsToastNotifier.ShowAppOutOfMemory();
            }
            else if (_launchFlags.IsPostCrash)
            {
                _logger.LogInformation("Launched post crash, showing notification.");
                _windowsToastNotifier.ShowAppCrashed();
            }
            else if (freshLaunch)
            {
                _logger.LogInformation("Showing main window.");
                _mainWindowService.ShowWindow();
            }

            // Reached by every path that does not return early, including the reconnect path,
            // where nothing is shown here.
            _logger.LogInformation("Initializing check for background update.");
            _backgroundUpdateChecker.InitializeCheck();
        }
        catch (Exception ex) when (ContainsCertificatePinningFailure(ex))
        {
            await HandleCertificatePinningFailure(ex, showWindow: freshLaunch);
        }
        catch (Exception ex)
        {
            await HandleStartupFailure(ex);
        }
    }

    private void BackgroundInit()
    {
        try
        {
            // Steps run in order and the first failure skips the rest, so a log cleanup failure
            // also leaves the error logger uninitialized and pending crash dumps unreported.
            _logCleanupService.Run();
            _bugsnagLogger.Init();

            // Reported only after Init, so the warning goes through the initialized error logger.
            if (DeviceIdReader.IsFallback)
            {
                _bugsnagLogger.Warning(
                    new InvalidOperationException("Device id unavailable — MachineGuid registry value could not be read; using fallback."));
            }
            _crashDumpReporter.ReportPendingCrashDumps();
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsError(ex, "Background init failed.");
        }
    }

    private static bool ContainsCertificatePinningFailure(Exception ex)
    {
        // Any HttpRequestException whose error is SecureConnectionError counts, wherever it sits:
        // every child of an AggregateException is searched, and other exceptions are followed
        // through InnerException. For example, an AggregateException holding an
        // InvalidOperationException that wraps such an HttpRequestException returns true.
        if (ex is HttpRequestException { HttpRequestError: HttpRequestError.SecureConnectionError })
        {
            return true;
        }

        if (ex is AggregateException aggregateException)
        {
            return aggregateException.InnerExceptions.Any(ContainsCertificatePinningFailure);
        }

        return ex.InnerException is not null && ContainsCertificatePinningFailure(ex.InnerException);
    }
    /// <summary>
    /// Initializes only the toast manager, not the user notification service. It switches to
    /// ForcedUpdate before showing the window on a fresh launch, and publishes the start message
    /// last.
    /// </summary>
    private async Task HandleForcedUpdateFlow(bool freshLaunch)
    {
        _logger.LogInformation("Initializing toast notifications.");
        _windowsToastManager.InitializeToastManager();

        _logger.LogInformation("Activating force update screens");
        await _appStateManager.ChangeStateWhenAll(AppState.ForcedUpdate);

        if (freshLaunch)
        {
            _logger.LogInformation("Showing main window.");
            _mainWindowService.ShowWindow();
        }

        _logger.LogInformation("Starting force update flow.");
        await _mediator.Publish(new StartForcedUpdateMessage());
    }
}
