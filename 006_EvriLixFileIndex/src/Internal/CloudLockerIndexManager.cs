/*
 * Cloud variant of LockerIndexManager. It passes the shared collaborators to the base class and
 * supplies each locker's cache manager through an injected factory.
 */
using System;
using EvriLix.Data.Lockers;
using EvriLix.FileIndex.Abstract;
using EvriLix.FileIndex.Abstract.Factories;
using EvriLix.FileIndex.Abstract.Internal;
using EvriLix.Logging.Interfaces;

namespace EvriLix.FileIndex.Internal
{
    internal class CloudLockerIndexManager : LockerIndexManager, ICloudLockerIndexManager
    {
        private readonly ILockerFileCacheManagerFactory _fileCacheManagerFactory;

        /// <summary>
        /// The base constructor takes the reconciler after the path subscription manager, which
        /// differs from the parameter order of this constructor.
        /// </summary>
        public CloudLockerIndexManager(Guid lockerId,
                                       ILockerFileCacheManagerFactory fileCacheManagerFactory,
                                       ILockerContentReconciler localLockerContentReconciler,
                                       ILockerFileSystemUpdateManager lockerFileSystemUpdateManager,
                                       IPathSubscriptionManager pathSubscriptionManager,
                                       IFileIndexThumbnailManager fileIndexThumbnailManager,
                                       ILockerManager lockerManager,
                                       IMelranexLogger logger)
            : base(lockerId, lockerFileSystemUpdateManager, pathSubscriptionManager, localLockerContentReconciler,
                   fileIndexThumbnailManager, lockerManager, logger)
        {
            _fileCacheManagerFactory = fileCacheManagerFactory;
        }

        /// <summary>
        /// Base-class hook for a locker's cache manager. This variant hands the mounted path to the
        /// injected factory and returns whatever the factory builds.
        /// </summary>
        protected override ILockerFileCacheManager CreateCacheManagerForLocker(string mountedPath)
        {
            return _fileCacheManagerFactory.CreateCacheManager(mountedPath);
        }
    }
}
