/*
 * Sets the permission and shared flag of a cloud locker from its vault item. Non-cloud or null
 * lockers, and items without an active key, leave the locker unchanged.
 */
using System.Linq;
using EvriLix.Core.Lockers;
using EvriLix.Data.Enums;
using EvriLix.Data.Extensions;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Vault;
using EvriLix.SysTray.Lockers.Interfaces;
using EvriLix.SystemBase.Utils;

namespace EvriLix.SysTray.Lockers
{
    [AppScope(Scope.Singleton, isPublic: true)]
    public class LockerShareStatusManager : ILockerShareStatusManager
    {
        public void UpdateLockerShareStatus(ManagedLocker locker, VaultSharableItem item)
        {
            if (locker is not { Type: LockerType.Cloud })
            {
                return;
            }

            if (item.ActiveItemKey == null)
            {
                return;
            }

            // set locker permission
            SetLockerOwnership(locker, item);

            // set locker share status
            SetLockerShareStatus(locker, item);
        }

        private void SetLockerOwnership(ManagedLocker locker, VaultSharableItem item)
        {
            // Takes the first ACL of the active key; an empty ACL list makes First throw.
            locker.Permission = item.ActiveItemKey.ItemAcls.First();
        }

        private void SetLockerShareStatus(ManagedLocker locker, VaultSharableItem item)
        {
            // A locker counts as shared only when more than one key is not deleted.
            locker.IsShared = item.Keys.Count(x => !x.DeletedAt.HasValue) > 1;
        }
    }
}
