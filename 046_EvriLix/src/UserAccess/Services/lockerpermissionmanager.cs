/*
 * Decides whether the current user may perform an operation on a locker by checking the locker's
 * Permission against the ValidRoles in the PermissionsAttribute on that Operation value. A null
 * locker or a non-cloud locker is always allowed. Computed answers are cached per locker and
 * operation for Constants.CacheLifeTime, and ClearCache drops them all. The parameterless
 * overloads look up the open locker lazily through the current container.
 */
using EvriLix.Core.Extensions;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Defaults;
using EvriLix.Data.Lockers;
using EvriLix.SystemBase.Utils;
using System;
using System.Linq;
using EvriLix.Data.Enums;
using EvriLix.ShareUI.Enums;
using Melranex.Communication.Ipc.Cache;

namespace EvriLix.UserAccess.Services
{
    [AppScope(Scope.Local, true, AppUsing.Client)]
    public class LockerPermissionManager : ILockerPermissionManager, IFeatureLockerActionValidator
    {
        /// <summary>
        /// Maps a key built from the locker id and the operation name to an earlier answer. Entries
        /// expire after Constants.CacheLifeTime.
        /// </summary>
        private readonly CacheDictionary<string, bool> _permissionCache =
            new CacheDictionary<string, bool>(Constants.CacheLifeTime);
        private readonly Lazy<ICurrentContainer> _currentContainer;

        public LockerPermissionManager(Lazy<ICurrentContainer> currentContainer)
        {
            _currentContainer = currentContainer;
        }

        /// <summary>
        /// The parameterless checks are about the locker that is open.
        /// </summary>
        public bool CanEditAddDeleteFiles() => CanEditAddDeleteFiles(_currentContainer.Value.GetLocker());

        public bool CanHandleOwnerAccess() => CanHandleOwnerAccess(_currentContainer.Value.GetLocker());

        public bool CanHandleOwnerAccess(Locker locker)
        {
            return HasPermission(locker, Operation.HandleOwnerAccess);
        }

        public bool CanEditAddDeleteFiles(Locker locker)
        {
            return HasPermission(locker, Operation.EditAddDeleteFiles);
        }

        public bool CanHandleUserAccess(Locker locker)
        {
            return HasPermission(locker, Operation.HandleUserAccess);
        }

        public bool CanRenameLocker(Locker locker)
        {
            return HasPermission(locker, Operation.RenameLocker);
        }

        public bool CanDeleteLocker(Locker locker)
        {
            return HasPermission(locker, Operation.DeleteLocker);
        }

        /// <summary>
        /// Three outcomes. A null or non-cloud locker returns true without touching the cache. An
        /// operation without a PermissionsAttribute returns false, and that answer is not cached.
        /// Otherwise membership of locker.Permission in ValidRoles is cached and returned, so later
        /// calls within the lifetime skip the attribute lookup.
        /// </summary>
        private bool HasPermission(Locker locker, Operation operation)
        {
            if (locker == null || !locker.IsCloudLocker())
            {
                return true;
            }

            if (_permissionCache.TryGetValue(GetCacheCompositeKey(locker, operation), out bool hasPermission))
            {
                return hasPermission;
            }

            var attribute = operation.GetAttribute<EvriLix.ShareUI.Attributes.PermissionsAttribute>();
            if (attribute == null)
            {
                return false;
            }

            bool result = attribute.ValidRoles.Contains(locker.Permission);
            _permissionCache.Add(GetCacheCompositeKey(locker, operation), result);

            return result;
        }

        private string GetCacheCompositeKey(Locker locker, Operation operation)
        {
            // Joins the id and the operation name with no separator. For example, locker id "L7"
            // with RenameLocker gives "L7RenameLocker".
            return $"{locker.LockerId}{operation}";
        }

        public void ClearCache()
        {
            _permissionCache?.Clear();
        }
    }
}
