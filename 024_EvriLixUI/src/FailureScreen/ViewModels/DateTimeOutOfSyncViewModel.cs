/*
 * Backs the failure screen for the TimeOutOfSync state. MediatR hands every
 * ApplicationStateChanged notification to Handle, which publishes an activation message carrying
 * this instance only for that state. A generated command lets the user open the system date and
 * time settings.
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

public partial class DateTimeOutOfSyncViewModel : BaseViewModel, INotificationHandler<ApplicationStateChanged>
{
    private readonly IMediator _mediator;
    private readonly IProcessStartService _processStartService;

    public DateTimeOutOfSyncViewModel(IMediator mediator, IProcessStartService processStartService)
    {
        _mediator = mediator;
        _processStartService = processStartService;
    }

    /// <summary>
    /// The toolkit generates a command from this private method. It passes a settings URI to the
    /// process start service and checks no result.
    /// </summary>
    [RelayCommand]
    private void GoToSettings()
    {
        _processStartService.StartProcess("ms-settings:dateandtime");
    }

    public Task Handle(ApplicationStateChanged notification, CancellationToken cancellationToken)
    {
        if (notification.NewState != AppState.TimeOutOfSync)
        {
            return Task.CompletedTask;
        }

        return _mediator.Publish(new ActivateUnauthenticatedScreenMessage(this), default);
    }
}
