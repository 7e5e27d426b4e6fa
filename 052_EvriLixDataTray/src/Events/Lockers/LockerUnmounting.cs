using System;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.Lockers
{
    /// <summary>
    /// The locker mounted at MountPath (its decrypted path) is about to be unmounted.
    /// </summary>
    public class LockerUnmounting : MediatorNotification
    {
        public Guid LockerId { get; }
        public string MountPath { get; }

        public LockerUnmounting(Guid lockerId, string mountPath)
        {
            LockerId = lockerId;
            MountPath = mountPath;
        }
    }
}
