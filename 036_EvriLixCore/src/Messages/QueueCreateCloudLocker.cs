using MediatR;
using EvriLix.Data.Lockers;

namespace EvriLix.Core.Messages
{
    /// <summary>
    /// Notification asking for the cloud record of a locker that was just converted to a cloud
    /// locker.
    /// </summary>
    public class QueueCreateCloudLocker : INotification
    {
        public Locker Locker { get; set; }

        public QueueCreateCloudLocker(Locker locker)
        {
            Locker = locker;
        }
    }
}
