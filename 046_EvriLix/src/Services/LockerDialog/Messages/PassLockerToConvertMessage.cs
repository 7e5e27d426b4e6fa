/*
 * Wraps one Locker in a message object for publishing through an event aggregator.
 */
using EvriLix.Data.Lockers;

namespace EvriLix.Services.LockerDialog.Messages
{
    public class PassLockerToConvertMessage
    {
        public Locker Locker;

        public PassLockerToConvertMessage(Locker locker)
        {
            Locker = locker;
        }
    }
}
