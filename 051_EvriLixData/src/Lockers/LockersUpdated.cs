using EvriLix.Data.Models;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Lockers
{
    /// <summary>
    /// The tray's list of lockers changed; it carries the whole new list.
    /// </summary>
    public class LockersUpdated : MediatorNotification
    {
        public LockerWithErrors[] Lockers { get; }

        public LockersUpdated(LockerWithErrors[] lockers)
        {
            Lockers = lockers;
        }
    }
}
