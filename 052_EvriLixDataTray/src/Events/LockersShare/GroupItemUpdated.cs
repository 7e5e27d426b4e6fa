using System;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.LockersShare
{
    /// <summary>
    /// A group of the user's organization was changed.
    /// </summary>
    public class GroupItemUpdated : MediatorNotification
    {
        public GroupItemUpdated(Guid groupId)
        {
            GroupId = groupId;
        }

        public Guid GroupId { get; }
    }
}
