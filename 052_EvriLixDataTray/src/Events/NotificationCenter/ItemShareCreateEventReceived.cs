using System;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.NotificationCenter
{
    /// <summary>
    /// The notification center reported a new share of an item.
    /// </summary>
    public class ItemShareCreateEventReceived : MediatorNotification
    {
        public Guid ItemId { get; }

        public ItemShareCreateEventReceived(Guid itemId)
        {
            ItemId = itemId;
        }
    }
}
