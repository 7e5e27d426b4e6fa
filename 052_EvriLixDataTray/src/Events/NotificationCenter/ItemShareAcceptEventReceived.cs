using System;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.NotificationCenter
{
    /// <summary>
    /// The notification center reported that a user accepted a share of an item.
    /// </summary>
    public class ItemShareAcceptEventReceived : MediatorNotification
    {
        public Guid ItemId { get; }

        public ItemShareAcceptEventReceived(Guid itemId)
        {
            ItemId = itemId;
        }
    }
}
