/*
 * Creates a cache manager for a mounted locker path by passing the path to the delegate given at
 * construction; each call runs that delegate once.
 */
using System;
using EvriLix.FileIndex.Abstract;
using EvriLix.FileIndex.Abstract.Factories;

namespace EvriLix.FileIndex.Factories
{
    public class LockerFileCacheManagerFactory : ILockerFileCacheManagerFactory
    {
        private readonly Func<string, ILockerFileCacheManager> _factory;

        public LockerFileCacheManagerFactory(Func<string, ILockerFileCacheManager> factory)
        {
            _factory = factory;
        }

        public ILockerFileCacheManager CreateCacheManager(string mountedPath)
        {
            return _factory(mountedPath);
        }
    }
}
