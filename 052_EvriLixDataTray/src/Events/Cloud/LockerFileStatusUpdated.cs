using System;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.Cloud
{
    /// <summary>
    /// The sync status of these files of a locker changed.
    /// </summary>
    public class LockerFileStatusUpdated : MediatorNotification
    {
        public Guid LockerId { get; }
        public RalveRiaFileInfo[] Files { get; }

        public LockerFileStatusUpdated(Guid lockerId, RalveRiaFileInfo[] files)
        {
            LockerId = lockerId;
            Files = files;
        }
    }
}
