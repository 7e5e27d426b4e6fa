/*
 * Pairs a Locker with an ILockerContainer in one message; both are read-only once constructed.
 */
namespace EvriLix.Data.Client.Messages
{
    using Data.Contracts;
    using Data.Lockers;

    public class MountedLockerPathMessage
    {
        public Locker Locker { get; }

        public ILockerContainer LockerContainer { get; }

        public MountedLockerPathMessage(Locker locker, ILockerContainer lockerContainer)
        {
            this.Locker = locker;
            this.LockerContainer = lockerContainer;
        }
    }
}
