using System;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Lockers
{
    /// <summary>
    /// A locker left the tray's list.
    /// </summary>
    public class LockerRemoved : MediatorNotification
    {
        public Guid LockerId { get; }

        public LockerRemoved(Guid lockerId)
        {
            LockerId = lockerId;
        }
    }
}
