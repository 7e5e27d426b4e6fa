/*
 * Chooses which of an item's keys becomes its active key. The candidates are the personal ItemKey,
 * unless it is deleted, and the first undeleted key whose FolderId matches one of the user's
 * groups. The personal key wins when no group key exists or when its first ACL is NONE; otherwise
 * the group key wins.
 */
using EvriLix.Data.Enums;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Models.Vault.Keys;
using Melranex.SecureData;
using System.Diagnostics.CodeAnalysis;
using MediatR;
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data.Tray.Contracts.Organizations;
using EvriLix.Data.Tray.Models;
using EvriLix.Infrastructure.Keys.Contracts;
using EvriLix.Infrastructure.Models;
using EvriLix.SystemBase.Utils;
using System.Linq;

namespace EvriLix.Infrastructure.Keys
{
    [AppScope(Scope.Singleton, useCase: AppUsing.Infrastructure)]
    public class ItemKeyResolver : IItemKeyResolver
    {
        private readonly IOrganizationGroupsManager _organizationGroupsManager;

        public ItemKeyResolver(IOrganizationGroupsManager organizationGroupsManager)
        {
            _organizationGroupsManager = organizationGroupsManager;
        }
        
        public void ResolveActiveItemKey(VaultSharableItem item)
        {
            // A null ItemKey stays null, and one that has DeletedAt set is dropped.
            var personalKey = item.ItemKey is null || !item.ItemKey.DeletedAt.HasValue ? item.ItemKey : null;

            var groupkey = item.Keys.FirstOrDefault(k =>
                _organizationGroupsManager.UserGroups.Any(g => g.Id == k.FolderId) && !k.DeletedAt.HasValue);

            // && binds tighter than ||. With a group key present and a personal key whose first
            // ACL is NONE, the personal key is used. With a deleted personal key and no group key,
            // ActiveItemKey becomes null.
            if (groupkey is null || personalKey != null && personalKey.ItemAcls.FirstOrDefault() == AclEnum.NONE)
            {
                item.ActiveItemKey = personalKey;
            }
            else
            {
                item.ActiveItemKey = groupkey;
            }
        }

        private bool IsKeyActive(VaultSharableItemKey k)
        {
            return _organizationGroupsManager.UserGroups
                .Any(g => g.Id == k.FolderId) && !k.DeletedAt.HasValue;
        }
    }
}
