/*
 * Read-only pairing of a locker with its container keys, both assigned once in the constructor
 * without null checks.
 */
using EvriLix.Data.Config;
using EvriLix.Data.Lockers;

namespace EvriLix.Cloud.RalveRia.Data
{
    public class CreatedLocker
    {
        public Locker Locker { get; }
        public ItemContainerKeys ContainerKeys { get; }

        public CreatedLocker(Locker locker, ItemContainerKeys containerKeys)
        {
            Locker = locker;
            ContainerKeys = containerKeys;
        }
    }
}
