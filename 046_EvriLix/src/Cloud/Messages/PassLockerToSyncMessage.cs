/*
 * Message carrying one locker in a public field set by the constructor.
 */
using EvriLix.Data.Lockers;

namespace EvriLix.Cloud.Messages
{
    public class PassLockerToSyncMessage
    {
        public Locker Locker;

        public PassLockerToSyncMessage(Locker locker)
        {
            Locker = locker;
        }
    }
}
