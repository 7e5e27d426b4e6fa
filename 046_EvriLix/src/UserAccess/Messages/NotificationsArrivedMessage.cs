/*
 * Carries the arrived notification items, aliased here as ItemShareUser. The sequence is kept
 * exactly as it was passed in.
 */
using System.Collections.Generic;
using EvriLix.Data.Config;
using ItemShareUser = EvriLix.Data.Config.NotificationItem;

namespace EvriLix.UserAccess.Messages
{
    public class NotificationsArrivedMessage
    {
        public IEnumerable<ItemShareUser> Shares { get; }

        public NotificationsArrivedMessage(IEnumerable<ItemShareUser> shares)
        {
            Shares = shares;
        }
    }
}
