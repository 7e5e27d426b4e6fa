/*
 * Implements INotificationPublisher by starting every handler on the thread pool and returning a
 * completed task at once, so handlers run concurrently and the caller never waits. A handler
 * failure is only logged through a continuation and never reaches the publisher's caller.
 */
using MediatR;
using Microsoft.Extensions.Logging;

namespace EvriLix.Shared;

/// <summary>
/// Publishes notifications in parallel, without awaiting, waiting or throwing in case of exceptions.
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
        foreach (NotificationHandlerExecutor handler in handlerExecutors)
        {
            // Task.Run with a task-returning lambda yields the handler's own task, so the
            // continuation observes the handler's fault. If the token is already cancelled, the
            // handler never starts.
            Task.Run(() => handler.HandlerCallback(notification, cancellationToken), cancellationToken)
                .ContinueWith((task, _) =>
                {
                    _logger.LogError(task.Exception, "Notification handler failed unexpectedly.");
                }, cancellationToken, TaskContinuationOptions.OnlyOnFaulted);
        }

        return Task.CompletedTask;
    }
}
