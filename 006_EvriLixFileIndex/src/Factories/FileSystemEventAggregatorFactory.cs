/*
 * Creates a file system event aggregator for a locker index manager by calling the delegate given
 * at construction, so whoever supplies that delegate decides how aggregators are built.
 */
using System;
using EvriLix.FileIndex.Abstract;
using EvriLix.FileIndex.Abstract.Internal;
using EvriLix.FileIndex.Abstract.Factories;

namespace EvriLix.FileIndex.Factories
{
    public class FileSystemEventAggregatorFactory : IFileSystemEventAggregatorFactory
    {
        private readonly Func<ILockerIndexManager, IFileSystemEventAggregator> _factory;

        public FileSystemEventAggregatorFactory(Func<ILockerIndexManager, IFileSystemEventAggregator> factory)
        {
            _factory = factory;
        }

        public IFileSystemEventAggregator CreateAggregator(ILockerIndexManager lockerIndexManager)
        {
            return _factory(lockerIndexManager);
        }
    }
}
