using EvriLix.Data.Lockers;
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Data.Tray.Events.Lockers
{
    /// <summary>
    /// The cloud's locker list no longer holds this locker: it is to be deleted here too.
    /// </summary>
    public class LockerDeleteInstructionReceived : MediatorNotification
    {
        public Locker Locker { get; }

        public LockerDeleteInstructionReceived(Locker locker)
        {
            Locker = locker;
        }
    }
}
