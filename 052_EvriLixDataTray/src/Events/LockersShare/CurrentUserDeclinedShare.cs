using System;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.LockersShare
{
    /// <summary>
    /// The user declined a locker shared with them.
    /// </summary>
    public class CurrentUserDeclinedShare : MediatorNotification
    {
        public CurrentUserDeclinedShare(Guid itemId)
        {
            ItemId = itemId;
        }

        public Guid ItemId { get; }
    }
}
