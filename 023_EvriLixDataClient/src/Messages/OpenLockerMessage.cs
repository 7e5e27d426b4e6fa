/*
 * Message with public readonly fields rather than properties: a required LockerSource, an optional
 * Locker that defaults to null, and a restore-config flag that defaults to false.
 */
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;

namespace EvriLix.Data.Client.Messages
{
    public class OpenLockerMessage
    {
        public readonly LockerSource Source;
        public readonly Locker Locker;
        public readonly bool RestoreConfig;

        public OpenLockerMessage(LockerSource source, Locker locker = null, bool restoreConfig = false)
        {
            this.Source = source;
            this.Locker = locker;
            this.RestoreConfig = restoreConfig;
        }
    }
}
