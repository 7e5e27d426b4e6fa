/*
 * Extends MediatR's Mediator so that a notification can choose how its handlers run. A
 * CustomPublisherNotification carries a PublishStrategy that selects one of the four injected
 * publishers. Any other notification takes the base class's default publishing path. Handlers are
 * resolved through MediatorServiceProvider, which wraps the Autofac scope.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Messages;
using EvriLix.Shared.Mediatr.Strategies;

namespace EvriLix.Shared.Mediatr;

internal class CustomMediator : Mediator
{
    private readonly Dictionary<PublishStrategy, INotificationPublisher> _publishers = new Dictionary<PublishStrategy, INotificationPublisher>();

    public CustomMediator(
        MediatorServiceProvider serviceProvider,
        ParallelNoWaitPublisher parallelNoWaitPublisher,
        ParallelWhenAllPublisher parallelWhenAllPublisher,
        AsyncNoWaitPublisher asyncNoWaitPublisher,
        AsyncWhenAllPublisher asyncWhenAllPublisher)
        : base(serviceProvider)
    {
        _publishers[PublishStrategy.ParallelNoWait] = parallelNoWaitPublisher;
        _publishers[PublishStrategy.ParallelWhenAll] = parallelWhenAllPublisher;

        _publishers[PublishStrategy.AsyncNoWait] = asyncNoWaitPublisher;
        _publishers[PublishStrategy.AsyncWhenAll] = asyncWhenAllPublisher;
    }

    protected override Task PublishCore(
        IEnumerable<NotificationHandlerExecutor> handlerExecutors,
        INotification notification,
        CancellationToken cancellationToken)
    {
        if (notification is not CustomPublisherNotification customPublisherNotification)
        {
            return base.PublishCore(handlerExecutors, notification, cancellationToken);
        }

        if (!_publishers.TryGetValue(customPublisherNotification.PublishStrategy, out INotificationPublisher? publisher))
        {
            // A strategy value without a publisher in the map, such as a newly added enum member,
            // throws here rather than falling back to the default path.
            throw new ArgumentException($"Strategy `{customPublisherNotification.PublishStrategy}` is not registered!");
        }

        // The chosen publisher decides what the returned task means: the NoWait publishers return
        // an already completed task, while the WhenAll publishers complete once every handler has
        // finished.
        return publisher.Publish(handlerExecutors, notification, cancellationToken);
    }
}
