/*
 * Turns each init chain finished notification into the shared failure flag: an unsuccessful run
 * publishes true and a successful one publishes false.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Messages;

namespace EvriLix.Core.Services.V4.ObservableOperations;

internal class InitChainObservableOperation : ObservableOperation, INotificationHandler<InitChainFinishedMessage>
{
    public Task Handle(InitChainFinishedMessage notification, CancellationToken cancellationToken)
    {
        FailureResultNotifier.OnNext(!notification.IsSuccessful);
        return Task.CompletedTask;
    }
}
