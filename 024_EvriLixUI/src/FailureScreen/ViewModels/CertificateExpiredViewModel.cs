/*
 * Reacts to ApplicationStateChanged notifications from MediatR and, only when the new state is
 * CertificateExpired, publishes an activation message that carries this view model.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;
using EvriLix.UI.Messages;

namespace EvriLix.UI.FailureScreen.ViewModels;

public class CertificateExpiredViewModel : BaseViewModel, INotificationHandler<ApplicationStateChanged>
{
    private readonly IMediator _mediator;

    public CertificateExpiredViewModel(IMediator mediator)
    {
        _mediator = mediator;
    }

    public Task Handle(ApplicationStateChanged notification, CancellationToken cancellationToken)
    {
        // Any other state completes at once, so several handlers can receive the same notification
        // and only the matching one acts.
        if (notification.NewState != AppState.CertificateExpired)
        {
            return Task.CompletedTask;
        }

        return _mediator.Publish(new ActivateUnauthenticatedScreenMessage(this), default);
    }
}
