using System;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.LockersShare
{
    /// <summary>
    /// A group of the user's organization was deleted.
    /// </summary>
    public class GroupItemDeleted : MediatorNotification
    {
        public GroupItemDeleted(Guid groupId)
        {
            GroupId = groupId;
        }

        public Guid GroupId { get; }
    }
}
