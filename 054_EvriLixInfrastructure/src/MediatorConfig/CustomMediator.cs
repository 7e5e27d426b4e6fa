/*
 * Extends MediatR's Mediator so that each MediatorNotification is published by the strategy it
 * names, while every other notification keeps the base behavior. The public constructor fills a
 * strategy-to-publisher map with ParallelNoWaitPublisher and ParallelWhenAllPublisher. Nothing
 * changes that map afterwards, and PublishCore only reads from it.
 */
using MediatR;
using EvriLix.Data.Tray.MediatorModels;
using EvriLix.Infrastructure.MediatorConfig.Strategies;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Infrastructure.MediatorConfig
{
    public class CustomMediator : Mediator
    {
        private readonly Dictionary<PublishStrategy, INotificationPublisher> _publishers =
            new Dictionary<PublishStrategy, INotificationPublisher>();

        /// <summary>
        /// MediatR's default publisher is kept for notifications that are not
        /// MediatorNotification, which go through base.PublishCore instead.
        /// </summary>
        private CustomMediator(
            IServiceProvider serviceProvider,
            INotificationPublisher parallelNoWaitPublisher,
            INotificationPublisher parallelWhenAllPublisher)
            : base(serviceProvider)
        {
            _publishers[PublishStrategy.ParallelNoWait] = parallelNoWaitPublisher;
            _publishers[PublishStrategy.ParallelWhenAll] = parallelWhenAllPublisher;
        }

        public CustomMediator(IServiceProvider serviceProvider)
            : this(
                serviceProvider,
                new ParallelNoWaitPublisher(),
                new ParallelWhenAllPublisher())
        {
        }

        protected override Task PublishCore(
            IEnumerable<NotificationHandlerExecutor> handlerExecutors,
            INotification notification,
            CancellationToken cancellationToken)
        {
            if (notification is not MediatorNotification mediatorNotification)
            {
                return base.PublishCore(handlerExecutors, notification, cancellationToken);
            }

            // Only ParallelNoWait and ParallelWhenAll are mapped, so any other PublishStrategy
            // value ends up in this branch.
            if (!_publishers.TryGetValue(mediatorNotification.PublishStrategy, out var publisher))
            {
                // PublishCore is not async, so this exception is thrown directly to the caller
                // instead of being returned as a faulted task.
                throw new ArgumentException($"Strategy `{mediatorNotification.PublishStrategy}` is not registered!");
            }

            return publisher.Publish(handlerExecutors, notification, cancellationToken);
        }
    }
}
