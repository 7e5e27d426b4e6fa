/*
 * Message carrying the locker to delete in a public, mutable field.
 */
using EvriLix.Data.Lockers;

namespace EvriLix.Sidebar.LeftSideBar.Messages
{
    public class PassLockerToDeleteMessage
    {
        public Locker Locker;

        public PassLockerToDeleteMessage(Locker locker)
        {
            Locker = locker;
        }
    }
}
