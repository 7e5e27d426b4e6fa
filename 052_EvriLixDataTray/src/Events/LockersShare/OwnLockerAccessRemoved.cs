using System;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.LockersShare
{
    /// <summary>
    /// The user's own access to a locker was removed.
    /// </summary>
    public class OwnLockerAccessRemoved : MediatorNotification
    {
        public OwnLockerAccessRemoved(Guid lockerId)
        {
            LockerId = lockerId;
        }

        public Guid LockerId { get; }
    }
}
