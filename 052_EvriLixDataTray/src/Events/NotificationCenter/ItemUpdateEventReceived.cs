using System;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.NotificationCenter
{
    /// <summary>
    /// The notification center reported an updated item.
    /// </summary>
    public class ItemUpdateEventReceived : MediatorNotification
    {
        public Guid UpdatedItemId { get; }

        public ItemUpdateEventReceived(Guid updatedItemId)
        {
            UpdatedItemId = updatedItemId;
        }
    }
}
