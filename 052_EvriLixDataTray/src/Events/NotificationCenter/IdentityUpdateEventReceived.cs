using System;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.NotificationCenter
{
    /// <summary>
    /// The notification center reported that the current key chain's identity was updated.
    /// </summary>
    public class IdentityUpdateEventReceived : MediatorNotification
    {
        public Guid IdentityId { get; }

        public IdentityUpdateEventReceived(Guid identityId)
        {
            IdentityId = identityId;
        }
    }
}
