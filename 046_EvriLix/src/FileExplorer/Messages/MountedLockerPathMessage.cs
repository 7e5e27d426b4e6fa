/*
 * Immutable message pairing a locker with a locker container; both values are fixed at
 * construction and read-only afterwards.
 */
using EvriLix.Core.Contracts;
using EvriLix.Data.Lockers;

namespace EvriLix.FileExplorer.Messages
{
    public class MountedLockerPathMessage
    {
        public Locker Locker { get; }
        public ILockerContainer LockerContainer { get; }
        public MountedLockerPathMessage(Locker locker, ILockerContainer lockerContainer)
        {
            Locker = locker;
            LockerContainer = lockerContainer;
        }
    }
}
