/*
 * Message for opening a locker: a required source plus an optional locker and restore-config flag,
 * defaulting to null and false, all readonly once built.
 */
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;

namespace EvriLix.Shell.Messages
{
    public class OpenLockerMessage
    {
        public readonly LockerSource Source;
        public readonly Locker Locker;
        public readonly bool RestoreConfig;
        public OpenLockerMessage(LockerSource source, Locker locker = null, bool restoreConfig = false)
        {
            Source = source;
            Locker = locker;
            RestoreConfig = restoreConfig;
        }
    }
}
