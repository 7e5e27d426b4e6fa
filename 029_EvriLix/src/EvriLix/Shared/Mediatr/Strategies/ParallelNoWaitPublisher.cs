using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;

namespace EvriLix.Shared.Mediatr.Strategies;

/// <summary>
/// Queues each handler to the thread pool so a synchronous handler cannot block the publisher.
/// </summary>
internal class ParallelNoWaitPublisher : INotificationPublisher
{
    private readonly ILogger<ParallelNoWaitPublisher> _logger;

    public ParallelNoWaitPublisher(ILogger<ParallelNoWaitPublisher> logger)
    {
        _logger = logger;
    }

    public Task Publish(IEnumerable<NotificationHandlerExecutor> handlerExecutors, INotification notification, CancellationToken cancellationToken)
    {
        // TL;DR; `Publish` should not block thread!
        // We have to publish notification as soon as possible without waiting for previous notifications processing.

        foreach (NotificationHandlerExecutor handler in handlerExecutors)
        {
            // Note that the lambda parameter is intentionally unused:
            // Without the closure, we may get CA2025 analyzer warning, which is not required for the current case.
            Task.Run(() => handler.HandlerCallback(notification, cancellationToken), cancellationToken)
                .ContinueWith((task, _) => { LogNotificationHandlerFailedUnexpectedly(task.Exception!); },
                            cancellationToken,
                            TaskContinuationOptions.OnlyOnFaulted);
        }

        // Returns at once; handler faults are only logged.
        return Task.CompletedTask;

        void LogNotificationHandlerFailedUnexpectedly(Exception exception)
        {
            _logger.LogError(exception, "Notification handler failed unexpectedly.");
        }
    }
}
