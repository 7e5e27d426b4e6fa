/*
 * Runs every handler on the thread pool and returns a task that completes once all of them have
 * finished, arranged so that several handler failures surface together.
 */
using MediatR;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Infrastructure.MediatorConfig.Strategies
{
    internal class ParallelWhenAllPublisher : INotificationPublisher
    {
        public Task Publish(
            IEnumerable<NotificationHandlerExecutor> handlerExecutors,
            INotification notification,
            CancellationToken cancellationToken)
        {
            var tasks = new List<Task>();
            foreach (var handler in handlerExecutors)
            {
                tasks.Add(Task.Run(() => handler.HandlerCallback(notification, cancellationToken), cancellationToken));
            }

            return Task
                .WhenAll(tasks)
                .ContinueWith(PropagateExceptions, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default)
                .Unwrap();
        }

        private Task PropagateExceptions(Task task)
        {
            // Awaiting a faulted WhenAll task rethrows only its first exception, so the flattened
            // aggregate is wrapped to make await throw the whole aggregate. For example, handlers
            // failing with A and B give AggregateException{A, B}, while a single failure A is
            // returned unchanged and rethrows A.
            if (task.IsFaulted && task.Exception != null && (task.Exception.InnerExceptions.Count > 1 || task.Exception.InnerException is AggregateException))
            {
                return Task.FromException(task.Exception.Flatten());
            }

            return task;
        }
    }
}
