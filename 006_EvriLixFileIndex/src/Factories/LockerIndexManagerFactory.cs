/*
 * Picks the index manager implementation for a locker by its type. Local lockers get a manager
 * from the local delegate and cloud lockers one from the cloud delegate, each built from the
 * locker's ID.
 */
using System;
using EvriLix.Data.Lockers;
using EvriLix.FileIndex.Abstract;
using EvriLix.FileIndex.Abstract.Factories;

namespace EvriLix.FileIndex.Factories
{
    public class LockerIndexManagerFactory : ILockerIndexManagerFactory
    {
        private readonly Func<Guid, ICloudLockerIndexManager> _cloudManagerFactory;
        private readonly Func<Guid, ILocalLockerIndexManager> _localManagerFactory;

        public LockerIndexManagerFactory(
            Func<Guid, ICloudLockerIndexManager> cloudManagerFactory,
            Func<Guid, ILocalLockerIndexManager> localManagerFactory
        )
        {
            _cloudManagerFactory = cloudManagerFactory;
            _localManagerFactory = localManagerFactory;
        }

        public ILockerIndexManager CreateManagerForLocker(Locker locker)
        {
            switch (locker.Type)
            {
                case LockerType.Local:
                    return _localManagerFactory(locker.LockerId);

                case LockerType.Cloud:
                    return _cloudManagerFactory(locker.LockerId);

                // Any LockerType value other than Local or Cloud, such as an integer cast to the
                // enum, throws ArgumentOutOfRangeException, so callers never receive a null
                // manager.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
