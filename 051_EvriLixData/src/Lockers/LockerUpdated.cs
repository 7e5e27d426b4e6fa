using EvriLix.Data.Models;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Lockers
{
    /// <summary>
    /// A locker was added to the tray's list or changed in it.
    /// </summary>
    public class LockerUpdated : MediatorNotification
    {
        public LockerWithErrors Locker { get; }

        public LockerUpdated(LockerWithErrors locker)
        {
            Locker = locker;
        }
    }
}
