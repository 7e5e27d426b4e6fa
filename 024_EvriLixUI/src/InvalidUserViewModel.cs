/*
 * View model for the invalid-user screen. When the state becomes InvalidUser, it shows itself as
 * the unauthenticated screen. Its OpenOnWeb command hands a fixed web address to the process start
 * service.
 */
namespace EvriLix.UI;

using CommunityToolkit.Mvvm.Input;
using MediatR;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;

public partial class InvalidUserViewModel : BaseViewModel, INotificationHandler<ApplicationStateChanged> {
    private readonly IMediator _mediator;
    private readonly IProcessStartService _processStartService;

    public InvalidUserViewModel(
        IMediator mediator,
        IProcessStartService processStartService) {
        _mediator = mediator;
        _processStartService = processStartService;
    }

    [RelayCommand]
    private void OpenOnWeb() {
        _processStartService.StartProcess("https://cloud.vault.example/");
    }

    /// <summary>
    /// Publishes with no cancellation token, so the token passed in is not forwarded.
    /// </summary>
    public Task Handle(ApplicationStateChanged notification, CancellationToken cancellationToken) {
        if (notification.NewState != AppState.InvalidUser) {
            return Task.CompletedTask;
        }

        return _mediator.Publish(new ActivateUnauthenticatedScreenMessage(this));
    }
}
