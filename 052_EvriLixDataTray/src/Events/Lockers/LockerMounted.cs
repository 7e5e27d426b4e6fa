using System;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.Lockers
{
    /// <summary>
    /// The locker was mounted at MountPath (its decrypted path).
    /// </summary>
    public class LockerMounted : MediatorNotification
    {
        public Guid LockerId { get; }
        public string MountPath { get; }

        public LockerMounted(Guid lockerId, string mountPath)
        {
            LockerId = lockerId;
            MountPath = mountPath;
        }
    }
}
