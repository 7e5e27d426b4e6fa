/*
 * Runs the app's startup sequence in a fixed order. Error-reporter setup goes to an unawaited
 * thread-pool task, and crypto is initialized synchronously. Settings, updater session, feature
 * config and server time are then awaited together before the window is created. A forced-update
 * flag diverts to HandleForcedUpdateFlow and ends startup there. Otherwise the sequence
 * initializes toasts, authenticates and starts argument watching, then chooses one of three paths:
 * post-update toast, crash toast, or showing the window. Apart from the post-update path, it
 * finishes with the background update check.
 */
using FeatureConfig.Abstractions;
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.App.Contracts;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.ApplicationState;
using EvriLix.Shared.Contracts.AppSettings;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.Core;
using EvriLix.Shared.Contracts.Crypto;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Logging;
using EvriLix.Shared.Contracts.Updater;
using EvriLix.Shared.Contracts.UI;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data;
using EvriLix.Shared;

namespace EvriLix.App.Services.Chains;

internal class StartupChain : IStartupChain
{
    /// <summary>
    /// Used at two levels: as critical for any failure in Init, and as an ordinary error for
    /// failures in BackgroundInit.
    /// </summary>
    private readonly IExceptionHandler<StartupChain> _exceptionHandler;
    private readonly IBugsnagErrorLogger _bugsnagLogger;
    private readonly IBackgroundUpdateChecker _backgroundUpdateChecker;
    private readonly IUpdaterServiceClient _updaterServiceClient;
    private readonly IWindowsToastNotifier _windowsToastNotifier;
    private readonly IWindowsToastManager _windowsToastManager;
    private readonly IApplicationStateManager _appStateManager;
    private readonly IStartupArgsProvider _startupArgsProvider;
    private readonly IStartupAuthHandler _startupAuthHandler;
    private readonly IMainWindowService _mainWindowService;
    private readonly IAppSettingsLoader _appSettingsLoader;
    private readonly ILaunchArgsWatcher _launchArgsWatcher;
    private readonly IFeatureConfig _featureConfig;
    private readonly ILogger<StartupChain> _logger;
    private readonly IMediator _mediator;
    private readonly ISodium _sodium;
    private readonly IServerTimeService _serverTimeService;

    public StartupChain(
        IBugsnagErrorLogger bugsnagLogger,
        IExceptionHandler<StartupChain> exceptionHandler,
        IBackgroundUpdateChecker backgroundUpdateChecker,
        IUpdaterServiceClient updaterServiceClient,
        IWindowsToastNotifier windowsToastNotifier,
        IWindowsToastManager windowsToastManager,
        IApplicationStateManager appStateManager,
        IStartupArgsProvider startupArgsProvider,
        IStartupAuthHandler startupAuthHandler,
        IMainWindowService mainWindowService,
        IAppSettingsLoader appSettingsLoader,
        ILaunchArgsWatcher launchArgsWatcher,
        IFeatureConfig featureConfig,
        ILogger<StartupChain> logger,
        IMediator mediator,
        ISodium sodium,
        IServerTimeService serverTimeService)
    {
        _bugsnagLogger = bugsnagLogger;
        _backgroundUpdateChecker = backgroundUpdateChecker;
        _updaterServiceClient = updaterServiceClient;
        _windowsToastNotifier = windowsToastNotifier;
        _windowsToastManager = windowsToastManager;
        _startupArgsProvider = startupArgsProvider;
        _startupAuthHandler = startupAuthHandler;
        _mainWindowService = mainWindowService;
        _appSettingsLoader = appSettingsLoader;
        _launchArgsWatcher = launchArgsWatcher;
        _exceptionHandler = exceptionHandler;
        _appStateManager = appStateManager;
        _featureConfig = featureConfig;
        _mediator = mediator;
        _logger = logger;
        _sodium = sodium;
        _serverTimeService = serverTimeService;
    }

    /// <summary>
    /// Starts the startup chain.
    /// </summary>
    public async Task Init()
    {
        _logger.LogInformation("Starting startup chain.");

        // Any exception after this point skips every later step, including showing the window and
        // the update check. It is passed to HandleAsCritical instead of being rethrown.
        try
        {
            // Start background init.
            _ = Task.Run(BackgroundInit);

            // Initialize crypto.
            var sodiumVersion = _sodium.Init();
            // Sodium.Init completes synchronously before any of the four prefetch tasks below is
            // started.
            _logger.LogInformation("Initialized Sodium, version: {Version}", sodiumVersion);

            // Prefetch async service dependencies.
            Task initAppSettingsTask = _appSettingsLoader.InitializeSettings();
            Task initUpdateSessionTask = _updaterServiceClient.InitializeSessionNoThrow();
            // Only the start order is fixed here. InitializeServerTime is called after Synchronize
            // has returned its task, and both then run concurrently until the WhenAll below.
            Task synchronizeFeatureConfigTask = _featureConfig.Synchronize();
            // Server time service must initialized after feature config.
            Task serverTimeSessionTask = _serverTimeService.InitializeServerTime();

            _logger.LogInformation("Initializing server time, app settings, updater and feature config.");
            // WhenAll completes only after all four tasks finish. If any one faults, the await
            // rethrows and the catch handles it as critical, so InitializeWindow is never reached.
            await Task.WhenAll(
                initAppSettingsTask,
                initUpdateSessionTask,
                synchronizeFeatureConfigTask,
                serverTimeSessionTask);

            // UI has main synchronization context so it must be initialized after async dependencies.
            _logger.LogInformation("Initializing window.");
            // The window is created on every path that passes WhenAll. ShowWindow is called only
            // in the forced-update flow and in a normal launch; post-update and post-crash
            // launches do not show it here.
            _mainWindowService.InitializeWindow();

            // If force update flag pops up, an update is needed for the app to be functional.
            // Skip the normal app startup flow.
            if (await _featureConfig.GetUpdateIsForcedFlag())
            {
                // Returning here skips authentication, argument watching, the launch-flag checks
                // and the background update check.
                await HandleForcedUpdateFlow();
                return;
            }

            // This goes before auth for users to be able to receive notifications for other accounts than the main one.
            _logger.LogInformation("Initializing toast notifications.");
            _windowsToastManager.InitializeToastManager();

            // First async auth, as creates the session needed for other services.
            _logger.LogInformation("Authenticating.");
            // Awaited so authentication finishes before argument watching starts. A failure jumps
            // to the catch and skips everything below.
            await _startupAuthHandler.Authenticate();

            _logger.LogInformation("Attaching argument listener.");
            // Started before the launch-flag branches, so watching is active on the post-update,
            // post-crash and normal paths alike.
            _launchArgsWatcher.StartWatching();

            // Post-update takes precedence. If both flags are true, only the update-success toast
            // appears, and the crash check below never runs.
            if (_startupArgsProvider.IsLaunchPostUpdate)
            {
                _logger.LogInformation("Launched post force-update.");
                _windowsToastNotifier.ShowUpdateSuccessToast();
                _logger.LogInformation("Initializing check for background update.");
                _backgroundUpdateChecker.InitializeCheck();
                // This branch runs the update check itself and returns, so a post-update launch
                // does not show the main window.
                return;
            }

            // A post-crash launch shows a crash toast instead of the window. Both branches then
            // fall through to the background update check.
            if (_startupArgsProvider.IsLaunchPostCrash)
            {
                _logger.LogInformation("Launched post crash, showing notification.");
                _windowsToastNotifier.ShowAppCrashed();
            }
            else
            {
                _logger.LogInformation("Showing main window.");
                _mainWindowService.ShowWindow();
            }

            // Always last to not disturb startup.
            _logger.LogInformation("Initializing check for background update.");
            _backgroundUpdateChecker.InitializeCheck();
        }
        catch (Exception e)
        {
            // Receives failures from every awaited step above, for example a faulted WhenAll or a
            // failed authentication.
            _exceptionHandler.HandleAsCritical(e);
        }
    }

    /// <summary>
    /// Start the execution of background startup tasks.
    /// </summary>
    private void BackgroundInit()
    {
        // This method runs on the thread-pool task Init starts and never awaits. Its exceptions
        // must therefore be caught here; they never reach Init's catch.
        try
        {
            // Initialize bugsnag logger in the background as it is expensive to actually
            // initialize the client without sending anything.
            _bugsnagLogger.Init();
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e, "Background init failed.");
        }
    }

    /// <summary>
    /// Perform the steps required for a forced update.
    /// </summary>
    private async Task HandleForcedUpdateFlow()
    {
        _logger.LogInformation("Initializing toast notifications.");
        // Repeated here because Init returns before reaching its own toast initialization on this
        // path.
        _windowsToastManager.InitializeToastManager();

        _logger.LogInformation("Activating force update screens");
        // Awaited before ShowWindow, so the state change has finished when the window appears.
        await _appStateManager.ChangeStateWhenAll(AppState.UpdateIsForced);

        _logger.LogInformation("Showing main window.");
        _mainWindowService.ShowWindow();

        _logger.LogInformation("Starting force update flow.");
        // MediatR's Publish awaits the notification handlers, so Init does not return until they
        // finish.
        await _mediator.Publish(new StartForcedUpdateMessage());
    }
}
