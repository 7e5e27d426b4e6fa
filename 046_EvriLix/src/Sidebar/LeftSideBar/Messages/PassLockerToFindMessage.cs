/*
 * Message carrying the locker to find in a public, mutable field.
 */
using EvriLix.Data.Lockers;

namespace EvriLix.Sidebar.LeftSideBar.Messages
{
    public class PassLockerToFindMessage
    {
        public Locker Locker;

        public PassLockerToFindMessage(Locker locker)
        {
            Locker = locker;
        }
    }
}
