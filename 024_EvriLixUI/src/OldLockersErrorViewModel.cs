/*
 * View model for the old-lockers error screen. On OldLockersState it publishes itself as the
 * unauthenticated screen. Its ContactSupport command passes a fixed support-request web address to
 * the process start service.
 */
namespace EvriLix.UI;

using CommunityToolkit.Mvvm.Input;
using MediatR;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;

public partial class OldLockersErrorViewModel : BaseViewModel, INotificationHandler<ApplicationStateChanged> {
    private readonly IMediator _mediator;
    private readonly IProcessStartService _processStartService;

    public OldLockersErrorViewModel(
        IMediator mediator,
        IProcessStartService processStartService) {
        _mediator = mediator;
        _processStartService = processStartService;
    }

    [RelayCommand]
    private void ContactSupport() {
        _processStartService.StartProcess("https://support.vault.example/hc/en-us/requests/new");
    }

    /// <summary>
    /// Every other state returns an already completed task, so this handler publishes nothing for
    /// those states.
    /// </summary>
    public Task Handle(ApplicationStateChanged notification, CancellationToken cancellationToken) {
        if (notification.NewState != AppState.OldLockersState) {
            return Task.CompletedTask;
        }

        return _mediator.Publish(new ActivateUnauthenticatedScreenMessage(this));
    }
}
