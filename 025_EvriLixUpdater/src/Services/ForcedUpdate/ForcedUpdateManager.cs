/*
 * Drives the forced-update flow and reacts to the updater's outcome notifications while the
 * forced-update flag is set. StartForcedUpdateMessage shows the in-progress screen and waits for
 * running jobs. It then requests a restart if an update was already installed, or otherwise asks
 * the updater service for updates. The answer arrives as a separate notification: failure or no
 * update shows the required screen, shutdown and reboot requests show their own screens, and a
 * finished install requests a restart. Two fields carry state between handlers: a run guard and a
 * flag recording a finished install.
 */
using MediatR;
using EvriLix.Shared.Contracts.Core;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.UI;
using FeatureConfig.Abstractions;
using EvriLix.Shared.Contracts.Updater;
using EvriLix.Shared.Data;
using EvriLix.Shared.Contracts.JobsModule;
using EvriLix.Shared.Contracts;
using EvriLix.Shared;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Updater.Services.ForcedUpdate;

public class ForcedUpdateManager :
    INotificationHandler<AppUpdateSystemRebootRequestedMessage>,
    INotificationHandler<StartForcedUpdateMessage>,
    INotificationHandler<AppUpdateFinishedMessage>,
    INotificationHandler<AppUpdateShutdownRequestedMessage>,
    INotificationHandler<AppUpdateFailedMessage>,
    INotificationHandler<NoUpdatesFoundMessage>
{
    private readonly IExceptionHandler<ForcedUpdateManager> _exceptionHandler;
    private readonly IMainWindowActivityService _mainWindowActivityService;
    private readonly IWindowsToastNotifier _windowsToastNotifier;
    private readonly IForcedUpdateScreenManager _screenManager;
    private readonly IUpdaterServiceClient _updaterService;
    private readonly IFeatureConfig _featureConfig;
    private readonly IJobManager _jobManager;
    private readonly IAppRestarter _appRestarter;

    /// <summary>
    /// Run guard used through Interlocked: 0 when idle, 1 while a StartForcedUpdateMessage handler
    /// is running.
    /// </summary>
    private int _isActivated;
    /// <summary>
    /// Written by the finished-install handler and read by the start handler, and never cleared
    /// here. It is volatile because different handlers touch it.
    /// </summary>
    private volatile bool _isUpdateInstalled;

    public ForcedUpdateManager(
        IExceptionHandler<ForcedUpdateManager> exceptionHandler,
        IMainWindowActivityService mainWindowActivityService,
        IWindowsToastNotifier windowsToastNotifier,
        IForcedUpdateScreenManager screenManager,
        IUpdaterServiceClient updaterService,
        IFeatureConfig featureConfig,
        IJobManager jobManager,
        IAppRestarter appRestarter)
    {
        _mainWindowActivityService = mainWindowActivityService;
        _windowsToastNotifier = windowsToastNotifier;
        _exceptionHandler = exceptionHandler;
        _updaterService = updaterService;
        _screenManager = screenManager;
        _featureConfig = featureConfig;
        _jobManager = jobManager;
        _appRestarter = appRestarter;
    }

    public async Task Handle(AppUpdateFailedMessage notification, CancellationToken cancellationToken)
    {
        if (await _featureConfig.GetUpdateIsForcedFlag(cancellationToken) == false)
        {
            return;
        }

        await _screenManager.ActivateRequiredScreen(cancellationToken);

        // When the main window is visible the screen is the only notice; otherwise a toast is
        // shown as well.
        if (!_mainWindowActivityService.IsVisible)
        {
            _windowsToastNotifier.ShowForcedUpdateRequiredToast();
        }
    }

    public async Task Handle(AppUpdateFinishedMessage notification, CancellationToken cancellationToken)
    {
        // This is recorded before the flag check. Example: a background update finishes while the
        // flag is off, the flag later turns on, and the next forced run then requests a restart
        // instead of checking again.
        _isUpdateInstalled = true;

        if (await _featureConfig.GetUpdateIsForcedFlag(cancellationToken) == false)
        {
            return;
        }

        // If we are installing forced update background - we should restart main app
        _appRestarter.RequestRestart(new[] { "PostForcedUpdate" });
    }

    public async Task Handle(AppUpdateShutdownRequestedMessage notification, CancellationToken cancellationToken)
    {
        if (await _featureConfig.GetUpdateIsForcedFlag(cancellationToken) == false)
        {
            return;
        }

        await _screenManager.ActivateAppShutdownScreen(cancellationToken);

        if (!_mainWindowActivityService.IsVisible)
        {
            _windowsToastNotifier.ShowForcedUpdateAppShutdownToast();
        }
    }

    public async Task Handle(AppUpdateSystemRebootRequestedMessage notification, CancellationToken cancellationToken)
    {
        if (await _featureConfig.GetUpdateIsForcedFlag(cancellationToken) == false)
        {
            return;
        }

        await _screenManager.ActivateSystemRebootScreen(cancellationToken);

        if (!_mainWindowActivityService.IsVisible)
        {
            _windowsToastNotifier.ShowForcedUpdateSystemRebootToast();
        }
    }

    public async Task Handle(NoUpdatesFoundMessage notification, CancellationToken cancellationToken)
    {
        if (await _featureConfig.GetUpdateIsForcedFlag(cancellationToken) == false)
        {
            return;
        }

        await _screenManager.ActivateRequiredScreen(cancellationToken);

        if (!_mainWindowActivityService.IsVisible)
        {
            _windowsToastNotifier.ShowForcedUpdateRequiredToast();
        }
    }

    public async Task Handle(StartForcedUpdateMessage notification, CancellationToken cancellationToken)
    {
        // Only start it once
        if (Interlocked.CompareExchange(ref _isActivated, 1, 0) != 0)
        {
            return;
        }

        // Reached only by the caller that moved the guard from 0 to 1. A message arriving mid-run
        // sees 1 and returns, so concurrent starts are dropped, not queued.
        try
        {
            await _screenManager.ActivateInProgress(cancellationToken);

            // Running jobs are paused and awaited before anything that can lead to an install or a
            // restart.
            await _jobManager.PauseAndWaitForJobsToFinish();

            if (_isUpdateInstalled)
            {
                // If we are installing forced update background - we should restart main app
                _appRestarter.RequestRestart(new[] { "PostForcedUpdate" });
            }
            else
            {
                // The outcome screens are set by the notification handlers above, not here; this
                // path changes the screen only when something throws.
                await _updaterService.CheckForUpdates();
            }
        }
        catch (Exception ex)
        {
            // Any failure, including one from the in-progress screen or the job pause, falls back
            // to the required screen, from which the retry toast can start a new run.
            _exceptionHandler.HandleAsWarning(ex, "Check for force update failed");

            await _screenManager.ActivateRequiredScreen(cancellationToken);
            if (!_mainWindowActivityService.IsVisible)
            {
                _windowsToastNotifier.ShowForcedUpdateRequiredToast();
            }
        }
        finally
        {
            // Resetting the guard lets a later StartForcedUpdateMessage, such as one from the
            // retry toast, start a new run.
            Interlocked.Exchange(ref _isActivated, 0);
        }
    }
}
