using System;
using MediatR;
using EvriLix.Core.Functional;
using EvriLix.Data.Lockers;

namespace EvriLix.Core.Messages
{
    /// <summary>
    /// Notification asking for the cloud record of a locker that was just converted to a cloud
    /// locker, and the callback that receives the locker or failure.
    /// </summary>
    public class QueueCreateCloudLocker : INotification
    {
        public Locker Locker { get; set; }
        public Action<Result<Locker>> Callback { get; set; }

        public QueueCreateCloudLocker(Locker locker, Action<Result<Locker>> callback)
        {
            Locker = locker;
            Callback = callback;
        }
    }
}
