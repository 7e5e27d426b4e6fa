/*
 * Declares one synchronous lookup that maps a destination path string to a Locker.
 */
using EvriLix.Data.Lockers;

namespace EvriLix.Core.Contracts.FileSystem
{
    public interface IDestinationPathLockerRetriever
    {
        Locker GetLocker(string destinationPath);
    }
}
