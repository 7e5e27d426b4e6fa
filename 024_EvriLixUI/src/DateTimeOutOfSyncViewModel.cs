/*
 * View model for the clock-out-of-sync screen. When the state becomes DateTimeOutOfSync, it
 * publishes itself as the unauthenticated screen. It also offers a command that opens the system
 * date and time settings.
 */
namespace EvriLix.UI;

using CommunityToolkit.Mvvm.Input;
using MediatR;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;

public partial class DateTimeOutOfSyncViewModel : BaseViewModel, INotificationHandler<ApplicationStateChanged> {
    private readonly IMediator _mediator;
    private readonly IProcessStartService _processStartService;

    public DateTimeOutOfSyncViewModel(
        IMediator mediator,
        IProcessStartService processStartService) {
        _mediator = mediator;
        _processStartService = processStartService;
    }

    /// <summary>
    /// The generated GoToSettings command passes the ms-settings date-and-time URI to the process
    /// start service.
    /// </summary>
    [RelayCommand]
    private void GoToSettings() {
        _processStartService.StartProcess("ms-settings:dateandtime");
    }

    public Task Handle(ApplicationStateChanged notification, CancellationToken cancellationToken) {
        if (notification.NewState != AppState.DateTimeOutOfSync) {
            return Task.CompletedTask;
        }

        return _mediator.Publish(new ActivateUnauthenticatedScreenMessage(this));
    }
}
