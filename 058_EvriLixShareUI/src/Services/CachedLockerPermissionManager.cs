/*
 * Wraps another ILockerPermissionManager and keeps its yes/no answers in a cache keyed by locker
 * id and Operation, so repeated checks skip the inner call. Each check returns a stored answer or
 * asks the inner manager once and stores the result. Overloads without a locker use the current
 * locker from the lazily resolved container. Incoming messages drop entries: a permission change
 * clears one locker, while lock, logout and authentication clear all.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Melranex.Communication.Ipc.Cache;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Defaults;
using EvriLix.Data.Lockers;
using EvriLix.ShareUI.Enums;

namespace EvriLix.ShareUI.Services
{
    public class CachedLockerPermissionManager : ILockerPermissionManager, IFeatureLockerActionValidator, IHandle<PermissionChangedForLockerMessage>, IHandle<LockBeginMessage>, IHandle<LogoutBeginMessage>, IHandle<UserAuthenticatedMessage>
    {
        private readonly ILockerPermissionManager _lockerPermissionManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly Lazy<ICurrentContainer> _currentContainer;
        /// <summary>
        /// Only GetCacheCompositeKey builds the keys, and false answers are stored just like true
        /// ones, so a denial is cached as well as a grant.
        /// </summary>
        private readonly CacheDictionary<string, bool> _permissionCache = new CacheDictionary<string, bool>(Constants.CacheLifeTime);

        public CachedLockerPermissionManager(
            ILockerPermissionManager lockerPermissionManager,
            Lazy<ICurrentContainer> currentContainer,
            IEventAggregator eventAggregator)
        {
            _lockerPermissionManager = lockerPermissionManager;
            _currentContainer = currentContainer;
            _eventAggregator = eventAggregator;
        }

        public bool CanEditAddDeleteFiles()
        {
            // The current locker supplies only the cache key here, while the answer itself comes
            // from the inner parameterless overload.
            Locker currentLocker = _currentContainer.Value.GetLocker();

            if (currentLocker == null)
            {
                // With no current locker there is no key to cache under, so the inner manager is
                // not asked.
                return false;
            }

            return GetOrCreate(currentLocker, Operation.EditAddDeleteFiles, () => _lockerPermissionManager.CanEditAddDeleteFiles());
        }

        public bool CanEditAddDeleteFiles(Locker locker)
        {
            return GetOrCreate(locker, Operation.EditAddDeleteFiles, () => _lockerPermissionManager.CanEditAddDeleteFiles(locker));
        }

        public bool CanHandleUserAccess(Locker locker)
        {
            return GetOrCreate(locker, Operation.HandleUserAccess, () => _lockerPermissionManager.CanHandleUserAccess(locker));
        }

        public bool CanHandleOwnerAccess()
        {
            Locker currentLocker = _currentContainer.Value.GetLocker();

            if (currentLocker == null)
            {
                return false;
            }

            return GetOrCreate(currentLocker, Operation.HandleOwnerAccess, () => _lockerPermissionManager.CanHandleOwnerAccess());
        }

        public bool CanHandleOwnerAccess(Locker locker)
        {
            return GetOrCreate(locker, Operation.HandleOwnerAccess, () => _lockerPermissionManager.CanHandleOwnerAccess(locker));
        }

        public bool CanRenameLocker(Locker locker)
        {
            return GetOrCreate(locker, Operation.RenameLocker, () => _lockerPermissionManager.CanRenameLocker(locker));
        }

        public bool CanDeleteLocker(Locker locker)
        {
            return GetOrCreate(locker, Operation.DeleteLocker, () => _lockerPermissionManager.CanDeleteLocker(locker));
        }

        /// <summary>
        /// Precondition: locker must be non-null, since its LockerId is read first. On a miss the
        /// factory runs once and its result is added, and on a hit it is not invoked.
        /// </summary>
        private bool GetOrCreate(Locker locker, Operation operation, Func<bool> factoryFunc)
        {
            string cacheKey = GetCacheCompositeKey(locker.LockerId, operation);

            if (!_permissionCache.TryGetValue(cacheKey, out bool permission))
            {
                bool freshValue = factoryFunc.Invoke();
                _permissionCache.Add(cacheKey, freshValue);
                return freshValue;
            }

            return permission;
        }

        private static string GetCacheCompositeKey(Guid lockerId, Operation operation)
        {
            // A Guid formats to a fixed 36-character string, so with the enum name appended, e.g.
            // "...0042RenameLocker", keys for different lockers or operations cannot coincide.
            return $"{lockerId}{operation}";
        }

        public Task HandleAsync(PermissionChangedForLockerMessage message, CancellationToken cancellationToken)
        {
            ClearCacheForLocker(message.LockerId);
            return Task.CompletedTask;
        }

        private void ClearCacheForLocker(Guid lockerId)
        {
            // Every Operation value is walked, so all possible keys for this locker are removed,
            // even ones never queried, while other lockers keep their entries.
            foreach (Operation operation in Enum.GetValues(typeof(Operation)))
            {
                _permissionCache.Remove(GetCacheCompositeKey(lockerId, operation));
            }

            Locker currentLocker = _currentContainer.Value.GetLocker();

            // Subscribers are told only when the changed locker is the current one, and changes to
            // other lockers just drop their entries.
            if (currentLocker != null && currentLocker.LockerId == lockerId)
            {
                _eventAggregator.PublishOnUIThreadAsync(new CurrentLockerPermissionsClearedMessage());
            }
        }

        private void ClearCache()
        {
            // Lock, logout and authentication all route here, so answers computed before one of
            // these session changes are not reused.
            _permissionCache.Clear();
        }

        public Task HandleAsync(LogoutBeginMessage message, CancellationToken cancellationToken)
        {
            ClearCache();
            return Task.CompletedTask;
        }

        public Task HandleAsync(LockBeginMessage message, CancellationToken cancellationToken)
        {
            ClearCache();
            return Task.CompletedTask;
        }

        public Task HandleAsync(UserAuthenticatedMessage message, CancellationToken cancellationToken)
        {
            ClearCache();
            return Task.CompletedTask;
        }
    }
}
