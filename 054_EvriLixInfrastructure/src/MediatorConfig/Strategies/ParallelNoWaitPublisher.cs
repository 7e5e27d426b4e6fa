/*
 * Starts every handler through TaskRunner.Run and returns an already completed task. The
 * publisher's caller therefore neither waits for the handlers nor sees their results or exceptions
 * through this task.
 */
using MediatR;
using EvriLix.Core.Functional;

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Infrastructure.MediatorConfig.Strategies
{
    internal class ParallelNoWaitPublisher : INotificationPublisher
    {
        public Task Publish(
            IEnumerable<NotificationHandlerExecutor> handlerExecutors,
            INotification notification,
            CancellationToken cancellationToken)
        {
            foreach (var handler in handlerExecutors)
            {
                TaskRunner.Run(() => handler.HandlerCallback(notification, cancellationToken), cancellationToken);
            }

            return Task.CompletedTask;
        }
    }
}
