/*
 * Starts every handler for a notification without awaiting any of them and returns at once. Each
 * handler is invoked on the calling thread, so its synchronous part runs before the next handler
 * starts. Faults are observed only by a continuation that logs them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;

namespace EvriLix.Shared.Mediatr.Strategies;

internal class AsyncNoWaitPublisher : INotificationPublisher
{
    private readonly ILogger<AsyncNoWaitPublisher> _logger;

    public AsyncNoWaitPublisher(ILogger<AsyncNoWaitPublisher> logger)
    {
        _logger = logger;
    }

    public Task Publish(IEnumerable<NotificationHandlerExecutor> handlerExecutors, INotification notification, CancellationToken cancellationToken)
    {
        // TL;DR; `Publish` should not block thread!
        // We have to publish notification as soon as possible without waiting for previous notifications processing.

        foreach (NotificationHandlerExecutor handler in handlerExecutors)
        {
            // The continuation shares the cancellation token, so a fault that happens after the
            // token is cancelled is not logged.
            handler.HandlerCallback(notification, cancellationToken)
                   .ContinueWith((task, _) => { LogNotificationHandlerFailedUnexpectedly(task.Exception!); },
                            cancellationToken,
                            TaskContinuationOptions.OnlyOnFaulted);
        }

        return Task.CompletedTask;

        void LogNotificationHandlerFailedUnexpectedly(Exception exception)
        {
            _logger.LogError(exception, "Notification handler failed unexpectedly.");
        }
    }
}
