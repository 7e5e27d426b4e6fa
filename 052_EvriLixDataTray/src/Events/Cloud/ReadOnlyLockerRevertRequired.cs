using System;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.Cloud
{
    /// <summary>
    /// These files of a read-only locker were changed locally and should be reverted to the cloud's
    /// version.
    /// </summary>
    public class ReadOnlyLockerRevertRequired : MediatorNotification
    {
        public Guid LockerId { get; }
        public RalveRiaFileInfo[] Files { get; }

        public ReadOnlyLockerRevertRequired(Guid lockerId, RalveRiaFileInfo[] files)
        {
            LockerId = lockerId;
            Files = files;
        }
    }
}
