/*
 * Drives the forced-update screens and toasts. Every outcome handler acts only while the
 * forced-update flag is set: it switches the forced-update screen and shows a toast when the main
 * window is not visible. StartForcedUpdateMessage runs the flow itself: show the in-progress
 * screen, drain jobs, then either restart if an update is already installed or ask the updater
 * service to check. _isActivated and _isUpdateInstalled are shared across these handlers.
 */
using FeatureConfig.Abstractions;
using MediatR;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Updater;

public class ForcedUpdateManager : INotificationHandler<AppUpdateSystemRebootRequestedMessage>,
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
    /// Holds 0 when idle and 1 while a StartForcedUpdateMessage flow runs. It changes only through
    /// Interlocked, so two messages arriving together start a single flow.
    /// </summary>
    private int _isActivated;
    /// <summary>
    /// Set by any AppUpdateFinishedMessage, forced or not, and read from another handler, hence
    /// volatile. Once it is true, a new forced flow restarts the app instead of checking again.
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
        if (!await _featureConfig.GetUpdateIsForcedFlag(cancellationToken)) return;

        await _screenManager.ActivateRequiredScreen(cancellationToken);
        if (!_mainWindowActivityService.IsVisible) _windowsToastNotifier.ShowForcedUpdateRequiredToast();
    }

    public async Task Handle(AppUpdateFinishedMessage notification, CancellationToken cancellationToken)
    {
        // Set before the flag check, so an update that finished while the flag was off still makes
        // a later forced flow restart instead of running another check.
        _isUpdateInstalled = true;
        if (!await _featureConfig.GetUpdateIsForcedFlag(cancellationToken)) return;
        _appRestarter.RequestRestart(["PostForcedUpdate"]);
    }

    public async Task Handle(AppUpdateShutdownRequestedMessage notification, CancellationToken cancellationToken)
    {
        if (!await _featureConfig.GetUpdateIsForcedFlag(cancellationToken)) return;

        await _screenManager.ActivateAppShutdownScreen(cancellationToken);
        if (!_mainWindowActivityService.IsVisible) _windowsToastNotifier.ShowForcedUpdateAppShutdownToast();
    }

    public async Task Handle(AppUpdateSystemRebootRequestedMessage notification, CancellationToken cancellationToken)
    {
        if (!await _featureConfig.GetUpdateIsForcedFlag(cancellationToken)) return;

        await _screenManager.ActivateSystemRebootScreen(cancellationToken);
        if (!_mainWindowActivityService.IsVisible) _windowsToastNotifier.ShowForcedUpdateSystemRebootToast();
    }

    public async Task Handle(NoUpdatesFoundMessage notification, CancellationToken cancellationToken)
    {
        // When no update is found while updating is forced, the user is left on the required
        // screen, the same as after a failed update.
        if (!await _featureConfig.GetUpdateIsForcedFlag(cancellationToken)) return;
        await _screenManager.ActivateRequiredScreen(cancellationToken);
        if (!_mainWindowActivityService.IsVisible) _windowsToastNotifier.ShowForcedUpdateRequiredToast();
    }

    public async Task Handle(StartForcedUpdateMessage notification, CancellationToken cancellationToken)
    {
        // A second message arriving while a flow runs returns at once; for example, a retry toast
        // pressed during a poll-started flow is ignored. The finally below resets the flag, so a
        // later message can start a new flow.
        if (Interlocked.CompareExchange(ref _isActivated, 1, 0) != 0) return;
        try
        {
            await _screenManager.ActivateInProgress(cancellationToken);
            // Jobs are drained before either the restart or the check, so neither runs while jobs
            // are still in progress.
            await _jobManager.PauseAndWaitForJobsToFinish();
            if (_isUpdateInstalled) { _appRestarter.RequestRestart(["PostForcedUpdate"]); return; }
            await _updaterService.CheckForUpdates();
        }
        catch (Exception e)
        {
#pragma warning disable CA1031
            if (e is UpdaterStartSkippedException) _exceptionHandler.HandleAsDebug(e, "Check for force update skipped");
            else _exceptionHandler.HandleAsWarning(e, "Check for force update failed");
#pragma warning restore CA1031
            // After any failure, including a skipped start, the flow ends on the required screen
            // instead of the in-progress one.
            await _screenManager.ActivateRequiredScreen(cancellationToken);
            if (!_mainWindowActivityService.IsVisible) _windowsToastNotifier.ShowForcedUpdateRequiredToast();
        }
        finally
        {
            Interlocked.Exchange(ref _isActivated, 0);
        }
    }
}
