using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Shared.Core.Extensions.Async;

namespace EvriLix.Shared.Mediatr.Strategies;

/// <summary>
/// Runs handlers on the thread pool and completes when all have finished.
/// </summary>
internal class ParallelWhenAllPublisher : INotificationPublisher
{
    public Task Publish(IEnumerable<NotificationHandlerExecutor> handlerExecutors, INotification notification, CancellationToken cancellationToken)
    {
        // TL;DR; `Publish` should not block thread!
        // We have to publish notification as soon as possible without waiting for previous notifications processing.

        var handlerTasks = new List<Task>();
        foreach (NotificationHandlerExecutor handler in handlerExecutors)
        {
            // Note that the lambda parameter is intentionally unused:
            // Without the closure, we may get CA2025 analyzer warning, which is not required for the current case.
            handlerTasks.Add(Task.Run(() => handler.HandlerCallback(notification, cancellationToken), cancellationToken));
        }

        // A cancelled token can stop queued handlers from starting at all.
        return Task.WhenAll(handlerTasks).WithAggregatedException(cancellationToken);
    }
}
