/*
 * Declares a factory that creates an index manager for a given locker.
 */
using EvriLix.Data.Lockers;

namespace EvriLix.FileIndex.Abstract.Factories
{
    public interface ILockerIndexManagerFactory
    {
        ILockerIndexManager CreateManagerForLocker(Locker locker);
    }
}
