/*
 * MediatR handler that reruns the auth chain whenever a StartAuthChainMessage or
 * UserUnauthenticatedMessage is published. Both handlers ignore the chain's result and return a
 * completed task, so a publisher's await ends as soon as the synchronous Execute call returns, and
 * each rerun stops again at the first handler that does not pass.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Data.Tray;
using EvriLix.Data.Tray.Contracts.Chain;
using EvriLix.Data.Tray.Events;
using EvriLix.Data.Tray.MediatorMessages;

namespace Melranex.Authentication.Services.AuthCoR;
public class AuthChainMessageHandler
    : INotificationHandler<StartAuthChainMessage>, INotificationHandler<UserUnauthenticatedMessage>
{
    private readonly IChain _authChain;

    public AuthChainMessageHandler(IChain authChain)
    {
        _authChain = authChain;
    }

    public Task Handle(UserUnauthenticatedMessage notification, CancellationToken cancellationToken)
    {
        _authChain.Execute();
        return Task.CompletedTask;
    }

    public Task Handle(StartAuthChainMessage notification, CancellationToken cancellationToken)
    {
        _authChain.Execute();
        return Task.CompletedTask;
    }
}
