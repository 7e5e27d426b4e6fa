/*
 * Implements MediatR's INotificationPublisher by calling each handler in turn on the caller's
 * thread and returning an already completed task, so the publisher never waits for handlers to
 * finish. A faulted handler task is only logged through a continuation and never reaches the
 * publisher's caller.
 */
using MediatR;
using Microsoft.Extensions.Logging;

namespace EvriLix.Shared;

/// <summary>
/// Publishes notifications in a loop, without awaiting, waiting or throwing in case of exceptions.
/// </summary>
internal class AsyncNoWaitPublisher : INotificationPublisher
{
    private readonly ILogger<AsyncNoWaitPublisher> _logger;

    public AsyncNoWaitPublisher(ILogger<AsyncNoWaitPublisher> logger)
    {
        _logger = logger;
    }

    public Task Publish(IEnumerable<NotificationHandlerExecutor> handlerExecutors, INotification notification, CancellationToken cancellationToken)
    {
        foreach (NotificationHandlerExecutor handler in handlerExecutors)
        {
            // OnlyOnFaulted runs the logging continuation only when the handler's task faults. If
            // cancellationToken is cancelled first, the continuation is cancelled instead and
            // nothing is logged.
            handler.HandlerCallback(notification, cancellationToken).ContinueWith((task, _) =>
            {
                _logger.LogError(task.Exception, "Notification handler failed unexpectedly.");
            }, cancellationToken, TaskContinuationOptions.OnlyOnFaulted);
        }

        return Task.CompletedTask;
    }
}
