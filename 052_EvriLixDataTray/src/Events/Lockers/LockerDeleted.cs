using System;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.Lockers
{
    /// <summary>
    /// A locker was deleted, locally and in the cloud.
    /// </summary>
    public class LockerDeleted : MediatorNotification
    {
        public Guid LockerId { get; }

        public LockerDeleted(Guid lockerId)
        {
            LockerId = lockerId;
        }
    }
}
