using System;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.Cloud
{
    /// <summary>
    /// A locker's checksum should be fixed, and the locker synced after.
    /// </summary>
    public class LockerChecksumFixRequired : MediatorNotification
    {
        public Guid LockerId { get; set; }
    }
}
