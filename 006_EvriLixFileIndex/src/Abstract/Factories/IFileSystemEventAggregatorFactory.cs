/*
 * Declares a factory that builds a file-system event aggregator tied to the locker index manager
 * passed in.
 */
using EvriLix.FileIndex.Abstract.Internal;

namespace EvriLix.FileIndex.Abstract.Factories
{
    public interface IFileSystemEventAggregatorFactory
    {
        IFileSystemEventAggregator CreateAggregator(ILockerIndexManager lockerIndexManager);
    }
}
