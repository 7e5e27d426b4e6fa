using System;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.NotificationCenter
{
    /// <summary>
    /// The notification center reported a deleted item (a locker, when the id is one).
    /// </summary>
    public class ItemDeleteEventReceived : MediatorNotification
    {
        public Guid DeletedItemId { get; }

        public ItemDeleteEventReceived(Guid deletedItemId)
        {
            DeletedItemId = deletedItemId;
        }
    }
}
