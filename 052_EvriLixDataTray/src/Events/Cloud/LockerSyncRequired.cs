using System;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.Cloud
{
    /// <summary>
    /// A locker should be synced with the cloud, and, with WithOffload, its files offloaded after;
    /// the callback, if any, gets the sync's result.
    /// </summary>
    public class LockerSyncRequired : MediatorNotification
    {
        public Guid LockerId { get; }
        public Action<RalveRiaSyncResult> Callback { get; }
        public bool WithOffload { get; set; }

        public LockerSyncRequired(Guid lockerId, Action<RalveRiaSyncResult> callback = null)
        {
            LockerId = lockerId;
            Callback = callback;
        }
    }
}
