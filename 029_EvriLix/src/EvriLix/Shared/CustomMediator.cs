/*
 * Extends MediatR's Mediator so that a CustomPublisherNotification is published with the
 * INotificationPublisher matching its PublishStrategy, while other notifications use the base
 * Mediator's own publishing. The constructor maps the four injected publishers to the four
 * strategies, and PublishCore looks up the strategy on every publish.
 */
using MediatR;
using EvriLix.Shared.Data;

namespace EvriLix.Shared;

/// <summary>
/// Allows controlling the policy for publishing notifications as well as injecting <see cref="IServiceProvider"/> instead of <see cref="IMediator"/> itself.
/// </summary>
// https://github.com/jbogard/MediatR/blob/master/src/MediatR/Mediator.cs
internal class CustomMediator : Mediator
{
    private readonly Dictionary<PublishStrategy, INotificationPublisher> _publishers = [];

    public CustomMediator(
        MediatorServiceProvider serviceProvider,
        ParallelNoWaitPublisher parallelNoWaitPublisher,
        ParallelWhenAllPublisher parallelWhenAllPublisher,
        AsyncNoWaitPublisher asyncNoWaitPublisher,
        AsyncWhenAllPublisher asyncWhenAllPublisher) : base(serviceProvider)
    {
        _publishers[PublishStrategy.ParallelNoWait] = parallelNoWaitPublisher;
        _publishers[PublishStrategy.ParallelWhenAll] = parallelWhenAllPublisher;
        _publishers[PublishStrategy.AsyncNoWait] = asyncNoWaitPublisher;
        _publishers[PublishStrategy.AsyncWhenAll] = asyncWhenAllPublisher;
    }

    protected override Task PublishCore(IEnumerable<NotificationHandlerExecutor> handlerExecutors, INotification notification, CancellationToken cancellationToken)
    {
        // Notifications that do not derive from CustomPublisherNotification fall through to
        // MediatR's default publisher.
        if (notification is not CustomPublisherNotification customPublisherNotification)
        {
            return base.PublishCore(handlerExecutors, notification, cancellationToken);
        }

        // A strategy value with no entry in the map, such as an undefined enum value, throws
        // ArgumentException rather than falling back to the default publisher.
        if (!_publishers.TryGetValue(customPublisherNotification.PublishStrategy, out INotificationPublisher publisher))
        {
            throw new ArgumentException($"Strategy `{customPublisherNotification.PublishStrategy}` is not registered!");
        }

        return publisher.Publish(handlerExecutors, notification, cancellationToken);
    }
}
