using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Updater;

/// <summary>
/// Runs when the user clicks the app-shutdown toast of a background update.
/// </summary>
internal class BackgroundUpdateAppShutdownToastHandler : IWindowsToastHandler
{
    private readonly IInteractiveUpdateLauncher _interactiveUpdateLauncher;
    private readonly IJobManager _jobManager;

    public BackgroundUpdateAppShutdownToastHandler(IInteractiveUpdateLauncher interactiveUpdateLauncher, IJobManager jobManager)
    {
        _interactiveUpdateLauncher = interactiveUpdateLauncher;
        _jobManager = jobManager;
    }

    public bool CanHandle(string actionLabel) => actionLabel == "background_update_app_shutdown";

    public async Task Handle(IReadOnlyDictionary<string, string> args)
    {
        // Running jobs are paused and drained before the installer starts and closes the app.
        await _jobManager.PauseAndWaitForJobsToFinish();
        // Requires InteractiveUpdateLauncher to have received an installer path from
        // AppUpdateShutdownRequestedMessage; otherwise it throws. Once it throws, or returns because
        // the installer was declined or cancelled, the app keeps running, so its jobs are resumed.
        try
        {
            _interactiveUpdateLauncher.LaunchInstaller();
        }
        finally
        {
            await _jobManager.Resume();
        }
    }
}

internal class BackgroundUpdateRestartAppToastHandler : IWindowsToastHandler
{
    private readonly IJobManager _jobManager;
    private readonly IAppRestarter _appRestarter;

    public BackgroundUpdateRestartAppToastHandler(IJobManager jobManager, IAppRestarter appRestarter)
    {
        _jobManager = jobManager;
        _appRestarter = appRestarter;
    }

    public bool CanHandle(string actionLabel) => actionLabel == "background_update_restart_app";

    public async Task Handle(IReadOnlyDictionary<string, string> args)
    {
        // Lets in-flight jobs finish so the restart does not interrupt them.
        await _jobManager.PauseAndWaitForJobsToFinish();
        // The restart passes the same "PostForcedUpdate" argument as the forced update flow.
        _appRestarter.RequestRestart(["PostForcedUpdate"]);
    }
}

internal class BackgroundUpdateSystemRebootToastHandler : IWindowsToastHandler
{
    private readonly IJobManager _jobManager;
    private readonly MediatR.IMediator _mediator;

    public BackgroundUpdateSystemRebootToastHandler(IJobManager jobManager, MediatR.IMediator mediator)
    {
        _jobManager = jobManager;
        _mediator = mediator;
    }

    public bool CanHandle(string actionLabel) => actionLabel == "background_update_restart_pc";

    public async Task Handle(IReadOnlyDictionary<string, string> args)
    {
        // Jobs are drained before the system restart is requested. The confirmation dialog is
        // modal, so once Publish returns or throws no reboot is under way and the jobs are resumed.
        await _jobManager.PauseAndWaitForJobsToFinish();
        try
        {
            await _mediator.Publish(new RestartTriggeredMessage(), default);
        }
        finally
        {
            await _jobManager.Resume();
        }
    }
}
