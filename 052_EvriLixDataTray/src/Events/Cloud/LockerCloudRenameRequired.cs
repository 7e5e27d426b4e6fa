using System;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.Cloud
{
    /// <summary>
    /// A cloud locker should be renamed to NewName.
    /// </summary>
    public class LockerCloudRenameRequired : MediatorNotification
    {
        public Guid LockerId { get; }
        public string NewName { get; }

        public LockerCloudRenameRequired(Guid lockerId, string newName)
        {
            LockerId = lockerId;
            NewName = newName;
        }
    }
}
