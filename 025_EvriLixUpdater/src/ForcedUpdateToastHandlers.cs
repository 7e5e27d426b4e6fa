/*
 * Toast action handlers for the forced-update flow, each selected by an exact action-label match
 * in CanHandle. One launches the deferred installer, one retries the forced update, and one
 * publishes a system restart request.
 */
using FeatureConfig.Abstractions;
using MediatR;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Updater;

internal class ForcedUpdateAppShutdownToastHandler : IWindowsToastHandler
{
    private readonly IInteractiveUpdateLauncher _interactiveUpdateLauncher;
    private readonly IJobManager _jobManager;

    public ForcedUpdateAppShutdownToastHandler(IInteractiveUpdateLauncher interactiveUpdateLauncher, IJobManager jobManager)
    {
        _interactiveUpdateLauncher = interactiveUpdateLauncher;
        _jobManager = jobManager;
    }

    public bool CanHandle(string actionLabel) => actionLabel == "force_update_app_shutdown";

    /// <summary>
    /// LaunchInstaller blocks until the installer exits, and it throws when no installer path was
    /// received or when the installer fails. Any such exception therefore leaves Handle
    /// synchronously rather than as a faulted task.
    /// </summary>
    public Task Handle(IReadOnlyDictionary<string, string> args)
    {
        _interactiveUpdateLauncher.LaunchInstaller();
        return Task.CompletedTask;
    }
}

internal class ForcedUpdateRetryToastHandler : IWindowsToastHandler
{
    private readonly IMediator _mediator;
    private readonly IFeatureConfig _featureConfig;
    private readonly IMainWindowService _mainWindowService;

    public ForcedUpdateRetryToastHandler(IMediator mediator, IFeatureConfig featureConfig, IMainWindowService mainWindowService)
    {
        _mediator = mediator;
        _featureConfig = featureConfig;
        _mainWindowService = mainWindowService;
    }

    public bool CanHandle(string actionLabel) => actionLabel == "force_update_retry";

    public async Task Handle(IReadOnlyDictionary<string, string> args)
    {
        // A toast pressed after the flag was cleared does nothing. Otherwise the window is shown
        // before publishing, so the user sees the screens that ForcedUpdateManager switches to.
        if(!await _featureConfig.GetUpdateIsForcedFlag()) return;
        _mainWindowService.ShowWindow();
        await _mediator.Publish(new StartForcedUpdateMessage());
    }
}

internal class ForcedUpdateSystemRebootToastHandler : IWindowsToastHandler
{
    private readonly IMediator _mediator;

    public ForcedUpdateSystemRebootToastHandler(IMediator mediator)
    {
        _mediator = mediator;
    }

    public bool CanHandle(string actionLabel) => actionLabel == "force_update_restart_pc";

    public Task Handle(IReadOnlyDictionary<string, string> args) =>
        _mediator.Publish(new RestartTriggeredMessage(), default);
}
