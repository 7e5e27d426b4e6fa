/*
 * Backs the screen for the InvalidUser state. Handle ignores every other ApplicationStateChanged
 * value, and for InvalidUser it publishes an activation message that names this view model. The
 * generated OpenOnWeb command starts a fixed web address through the process start service.
 */
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;
using EvriLix.UI.Messages;

namespace EvriLix.UI.FailureScreen.ViewModels;

public partial class InvalidUserViewModel : BaseViewModel, INotificationHandler<ApplicationStateChanged>
{
    private readonly IMediator _mediator;
    private readonly IProcessStartService _processStartService;

    public InvalidUserViewModel(IMediator mediator, IProcessStartService processStartService)
    {
        _mediator = mediator;
        _processStartService = processStartService;
    }

    [RelayCommand]
    private void OpenOnWeb()
    {
        _processStartService.StartProcess("https://cloud.vault.example/");
    }

    /// <summary>
    /// Other states return a completed task, so MediatR's publish finishes with no work done here.
    /// </summary>
    public Task Handle(ApplicationStateChanged notification, CancellationToken cancellationToken)
    {
        if (notification.NewState != AppState.InvalidUser)
        {
            return Task.CompletedTask;
        }

        return _mediator.Publish(new ActivateUnauthenticatedScreenMessage(this), default);
    }
}
