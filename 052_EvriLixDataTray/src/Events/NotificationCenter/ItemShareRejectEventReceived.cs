using System;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.NotificationCenter
{
    /// <summary>
    /// The notification center reported that a user rejected a share of an item.
    /// </summary>
    public class ItemShareRejectEventReceived : MediatorNotification
    {
        public Guid ItemId { get; }

        public ItemShareRejectEventReceived(Guid itemId)
        {
            ItemId = itemId;
        }
    }
}
