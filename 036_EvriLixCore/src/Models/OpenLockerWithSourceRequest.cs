/*
 * Pairs a locker with the LockerSource it is opened from; both stay settable after construction.
 */
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;

namespace EvriLix.Core.Models
{
    public class OpenLockerWithSourceRequest
    {
        public OpenLockerWithSourceRequest(Locker locker, LockerSource source)
        {
            Locker = locker;
            Source = source;
        }

        public Locker Locker { get; set; }

        public LockerSource Source { get; set; }
    }
}
