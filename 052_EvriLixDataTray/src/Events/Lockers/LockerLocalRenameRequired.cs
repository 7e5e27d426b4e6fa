using System;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.Lockers
{
    /// <summary>
    /// A locker's folder on this machine should be renamed to NewName.
    /// </summary>
    public class LockerLocalRenameRequired : MediatorNotification
    {
        public Guid LockerId { get; }
        public string NewName { get; }

        public LockerLocalRenameRequired(Guid lockerId, string newName)
        {
            LockerId = lockerId;
            NewName = newName;
        }
    }
}
