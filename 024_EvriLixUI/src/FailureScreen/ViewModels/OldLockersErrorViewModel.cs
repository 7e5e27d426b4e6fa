/*
 * Backs the screen for the CannotDecryptLockers state. Handle publishes an activation message
 * carrying this instance when that state arrives and returns at once for any other state. The
 * ContactSupport command, generated from the private method, opens a fixed support request page
 * through the process start service.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;
using EvriLix.UI.Messages;
using CommunityToolkit.Mvvm.Input;

namespace EvriLix.UI.FailureScreen.ViewModels;

public partial class OldLockersErrorViewModel : BaseViewModel, INotificationHandler<ApplicationStateChanged>
{
    private readonly IMediator _mediator;
    private readonly IProcessStartService _processStartService;

    public OldLockersErrorViewModel(IMediator mediator, IProcessStartService processStartService)
    {
        _mediator = mediator;
        _processStartService = processStartService;
    }

    [RelayCommand]
    private void ContactSupport()
    {
        _processStartService.StartProcess("https://support.vault.example/hc/en-us/requests/new");
    }

    public Task Handle(ApplicationStateChanged notification, CancellationToken cancellationToken)
    {
        if (notification.NewState != AppState.CannotDecryptLockers)
        {
            return Task.CompletedTask;
        }

        // The default token is passed here, so the incoming cancellationToken does not reach this
        // publish.
        return _mediator.Publish(new ActivateUnauthenticatedScreenMessage(this), default);
    }
}
