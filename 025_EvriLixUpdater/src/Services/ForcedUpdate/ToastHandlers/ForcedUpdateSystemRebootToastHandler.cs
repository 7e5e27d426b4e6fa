/*
 * Answers the force_update_restart_pc toast action by publishing RestartTriggeredMessage. The
 * returned task completes when the publish does, and the restart itself is left to that message's
 * handlers.
 */
using MediatR;
using EvriLix.Shared.Contracts.Core;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Messages;
using System.Threading.Tasks;

namespace EvriLix.Updater.Services.ForcedUpdate.ToastHandlers;

internal class ForcedUpdateSystemRebootToastHandler : IWindowsToastHandler
{
    private readonly IMediator _mediator;

    public ForcedUpdateSystemRebootToastHandler(IMediator mediator)
    {
        _mediator = mediator;
    }

    public bool CanHandle(string actionLabel)
    {
        return actionLabel == "force_update_restart_pc";
    }

    public Task Handle()
    {
        return _mediator.Publish(new RestartTriggeredMessage());
    }
}
