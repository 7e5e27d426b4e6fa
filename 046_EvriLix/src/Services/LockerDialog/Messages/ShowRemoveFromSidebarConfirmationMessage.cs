/*
 * Message carrying one Locker, set in the constructor and read-only afterwards.
 */
using EvriLix.Data.Lockers;

namespace EvriLix.Services.LockerDialog.Messages
{
    public class ShowRemoveFromSidebarConfirmationMessage
    {
        public Locker Locker { get; }

        public ShowRemoveFromSidebarConfirmationMessage(Locker locker)
        {
            Locker = locker;
        }
    }
}
