/*
 * View model that asks for itself to be shown as the unauthenticated screen when the application
 * state becomes CertificateExpiredState; it ignores every other state.
 */
namespace EvriLix.UI;

using MediatR;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;

public class CertificateExpiredViewModel : BaseViewModel, INotificationHandler<ApplicationStateChanged> {
    private readonly IMediator _mediator;

    public CertificateExpiredViewModel(IMediator mediator) {
        _mediator = mediator;
    }

    public Task Handle(ApplicationStateChanged notification, CancellationToken cancellationToken) {
        if (notification.NewState != AppState.CertificateExpiredState) {
            return Task.CompletedTask;
        }

        return _mediator.Publish(new ActivateUnauthenticatedScreenMessage(this));
    }
}
