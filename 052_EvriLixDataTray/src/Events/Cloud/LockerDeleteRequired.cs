using System;
using EvriLix.Core.Functional;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.Cloud
{
    /// <summary>
    /// A cloud locker should be deleted; the callback gets the outcome.
    /// </summary>
    public class LockerDeleteRequired : MediatorNotification
    {
        public Guid LockerId { get; }
        public Action<Result> Callback { get; }

        public LockerDeleteRequired(Guid lockerId, Action<Result> callback)
        {
            LockerId = lockerId;
            Callback = callback;
        }
    }
}
