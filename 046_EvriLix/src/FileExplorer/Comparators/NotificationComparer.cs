/*
 * Sorts notification view models newest first by negating the timestamp comparison. Nulls go last,
 * and the same reference compares equal.
 */
using System.Collections;
using EvriLix.Data.Client.Contracts.Notifications;

namespace EvriLix.FileExplorer.Comparators
{
    public class NotificationComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            // Objects that are not notification view models become null and so sort last.
            return Compare(x as INotificationViewModel, y as INotificationViewModel);
        }

        public int Compare(INotificationViewModel x, INotificationViewModel y)
        {
            if (ReferenceEquals(x, y))
            {
                return 0;
            }

            if (y is null)
            {
                return -1;
            }

            if (x is null)
            {
                return 1;
            }

            return -x.TimeStamp.CompareTo(y.TimeStamp);
        }
    }
}
