using System;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.Cloud
{
    /// <summary>
    /// An item of a locker changed in the cloud; the locker should be synced again.
    /// </summary>
    public class LockerItemUpdated : MediatorNotification
    {
        public Guid LockerId { get; }

        public LockerItemUpdated(Guid lockerId)
        {
            LockerId = lockerId;
        }
    }
}
