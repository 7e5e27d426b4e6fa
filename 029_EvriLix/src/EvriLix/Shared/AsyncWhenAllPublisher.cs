using MediatR;
using EvriLix.Shared.Core;

namespace EvriLix.Shared;

/// <summary>
/// Publishes notifications in a loop, awaiting till they complete; aggregates notification exceptions
/// </summary>
internal class AsyncWhenAllPublisher : INotificationPublisher
{
    /// <summary>
    /// Every handler is started before any is awaited, so one failing handler does not stop the
    /// others.
    /// </summary>
    public Task Publish(IEnumerable<NotificationHandlerExecutor> handlerExecutors, INotification notification, CancellationToken cancellationToken)
    {
        var tasks = new List<Task>();

        // :S1121: Extracting the variable would not make this more readable
        #pragma warning disable S1121
        foreach (NotificationHandlerExecutor? handler in handlerExecutors)
        {
            tasks.Add(handler.HandlerCallback(notification, cancellationToken));
        }
        #pragma warning restore S1121

        // The caller gets every handler failure together, not only the first one that Task.WhenAll
        // would rethrow.
        return Task.WhenAll(tasks).WithAggregatedException(cancellationToken);
    }
}
