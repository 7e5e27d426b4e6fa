/*
 * Switches the unauthenticated screen among four forced-update view models, which are injected
 * once and reused. Each Activate method wraps one of them in an
 * ActivateUnauthenticatedScreenMessage and publishes it through the mediator, passing the caller's
 * cancellation token along. As a MediatR notification handler it reacts only to ForceUpdateState,
 * which shows the required-update screen. The in-progress, reboot and shutdown screens appear only
 * when callers of IForcedUpdateScreenManager ask for them.
 */
namespace EvriLix.UI;

using MediatR;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;

internal class ForcedUpdateScreenManager : INotificationHandler<ApplicationStateChanged>, IForcedUpdateScreenManager {
    private readonly ForcedUpdateAppShutdownViewModel _appShutdownViewModel;
    private readonly ForcedUpdateSystemRebootViewModel _systemRebootViewModel;
    private readonly ForcedUpdateInProgressViewModel _inProgressViewModel;
    private readonly ForcedUpdateRequiredViewModel _requiredViewModel;
    private readonly IMediator _mediator;

    public ForcedUpdateScreenManager(
        ForcedUpdateAppShutdownViewModel appShutdownViewModel,
        ForcedUpdateSystemRebootViewModel systemRebootViewModel,
        ForcedUpdateInProgressViewModel inProgressViewModel,
        ForcedUpdateRequiredViewModel requiredViewModel,
        IMediator mediator) {

        _appShutdownViewModel = appShutdownViewModel;
        _systemRebootViewModel = systemRebootViewModel;
        _inProgressViewModel = inProgressViewModel;
        _requiredViewModel = requiredViewModel;
        _mediator = mediator;
    }

    /// <summary>
    /// Returns the publish task, so a caller that awaits it waits for the mediator's handlers.
    /// </summary>
    public Task ActivateInProgress(CancellationToken cancellationToken = default) {
        return _mediator.Publish(new ActivateUnauthenticatedScreenMessage(_inProgressViewModel), cancellationToken);
    }

    public Task ActivateRequiredScreen(CancellationToken cancellationToken = default) {
        return _mediator.Publish(new ActivateUnauthenticatedScreenMessage(_requiredViewModel), cancellationToken);
    }

    public Task ActivateSystemRebootScreen(CancellationToken cancellationToken = default) {
        return _mediator.Publish(new ActivateUnauthenticatedScreenMessage(_systemRebootViewModel), cancellationToken);
    }

    public Task ActivateAppShutdownScreen(CancellationToken cancellationToken = default) {
        return _mediator.Publish(new ActivateUnauthenticatedScreenMessage(_appShutdownViewModel), cancellationToken);
    }

    /// <summary>
    /// Any other state returns a completed task without publishing anything.
    /// </summary>
    public Task Handle(ApplicationStateChanged notification, CancellationToken cancellationToken) {
        if(notification.NewState != AppState.ForceUpdateState) {
            return Task.CompletedTask;
        }

        return this.ActivateRequiredScreen(cancellationToken);
    }
}
