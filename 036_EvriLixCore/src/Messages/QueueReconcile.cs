/*
 * MediatR notification carrying only an optional callback for a plain Result; the parameterless
 * constructor leaves it null, so handlers must allow for no callback.
 */
using System;
using MediatR;
using EvriLix.Core.Functional;

namespace EvriLix.Core.Messages
{
    public class QueueReconcile : INotification
    {
        public Action<Result> Callback { get; set; }

        public QueueReconcile(Action<Result> callback)
        {
            Callback = callback;
        }

        public QueueReconcile()
        {
            Callback = null;
        }
    }
}
