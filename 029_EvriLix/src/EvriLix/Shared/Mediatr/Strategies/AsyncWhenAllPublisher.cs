using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Shared.Core.Extensions.Async;

namespace EvriLix.Shared.Mediatr.Strategies;

/// <summary>
/// Starts all handlers on the caller's thread, then waits for all of them together.
/// </summary>
internal class AsyncWhenAllPublisher : INotificationPublisher
{
    public Task Publish(IEnumerable<NotificationHandlerExecutor> handlerExecutors, INotification notification, CancellationToken cancellationToken)
    {
        // TL;DR; `Publish` should not block thread!
        // We have to publish notification as soon as possible without waiting for previous notifications processing.

        var handlerTasks = new List<Task>();
        foreach (NotificationHandlerExecutor handler in handlerExecutors)
        {
            handlerTasks.Add(handler.HandlerCallback(notification, cancellationToken));
        }

        // Awaiting the result surfaces every handler failure, not just the first.
        return Task.WhenAll(handlerTasks).WithAggregatedException(cancellationToken);
    }
}
