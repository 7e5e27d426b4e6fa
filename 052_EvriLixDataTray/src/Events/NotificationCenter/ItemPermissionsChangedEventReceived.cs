using System;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.NotificationCenter
{
    /// <summary>
    /// The notification center reported that the permissions on an item changed.
    /// </summary>
    public class ItemPermissionsChangedEventReceived : MediatorNotification
    {
        public Guid ItemId { get; }

        public ItemPermissionsChangedEventReceived(Guid itemId)
        {
            ItemId = itemId;
        }
    }
}
