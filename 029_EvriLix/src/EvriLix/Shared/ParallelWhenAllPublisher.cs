using MediatR;
using EvriLix.Shared.Core;

namespace EvriLix.Shared;

/// <summary>
/// Publishes notifications in parallel, awaiting till they complete; aggregates notification exceptions.
/// </summary>
internal class ParallelWhenAllPublisher : INotificationPublisher
{
    /// <summary>
    /// Like the async variant but each handler starts on the thread pool, so the caller's thread
    /// does no handler work.
    /// </summary>
    public Task Publish(IEnumerable<NotificationHandlerExecutor> handlerExecutors, INotification notification, CancellationToken cancellationToken)
    {
        var tasks = new List<Task>();

        // :S1121: Extracting the variable would not make this more readable
        #pragma warning disable S1121
        foreach (NotificationHandlerExecutor? handler in handlerExecutors)
        {
            tasks.Add(Task.Run(() => handler.HandlerCallback(notification, cancellationToken), cancellationToken));
        }
        #pragma warning restore S1121

        // Fails with all handler errors together once every handler has finished.
        return Task.WhenAll(tasks).WithAggregatedException(cancellationToken);
    }
}
