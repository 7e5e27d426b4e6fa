using System.Threading.Tasks;
using MediatR;
using EvriLix.Shared.Contracts.Core;
using EvriLix.Shared.Contracts.Users;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Messages;

namespace EvriLix.Core.Services.NPS;

internal class NpsToastHandler(
    IMediator mediator,
    ICurrentUserProvider currentUserProvider)
    : IWindowsToastHandler
{
    public bool CanHandle(string actionLabel)
    {
        return actionLabel is "open_nps_form";
    }

    public Task Handle()
    {
        // With no signed-in user the click is dropped, so a survey toast left from a previous
        // session opens nothing.
        return currentUserProvider.User == null ? Task.CompletedTask : mediator.Publish(new NpsFormRequested());
    }
}
