/*
 * Counts the lockers that are shared with someone and sends that count as an event. A locker
 * counts as shared when any of its keys carries an email.
 */
using System.Collections.Generic;
using System.Linq;
using EvriLix.Core.Topics.LockerShare;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Models.Vault.Keys;
using EvriLix.SysTray.Services.Analytics.Contracts;
using EvriLix.SystemBase.Utils;

namespace EvriLix.SysTray.Services.Analytics
{
    [AppScope(Scope.DEFAULT)]
    public class SharedLockersAnalyticsService : ISharedLockersAnalyticsService
    {
        private readonly ILockerShareEventsService _lockerShareEventsService;

        public SharedLockersAnalyticsService(ILockerShareEventsService lockerShareEventsService)
        {
            _lockerShareEventsService = lockerShareEventsService;
        }

        public void SendAccessibleLockersInformation(VaultSharableItem[] items)
        {
            IEnumerable<VaultSharableItem> sharedItems = items.Where(IsLockerShared);
            // The count is cast to ulong for the event call.
            _lockerShareEventsService.SendAccessibleSharedLockersCount((ulong)sharedItems.Count());
        }

        private bool IsLockerShared(VaultSharableItem item)
        {
            IEnumerable<VaultSharableItemKey>? keys = item.Keys;
            // A null Keys collection counts as not shared. Any key with a non-empty Email makes
            // the locker shared.
            return keys is not null && keys.Count(k => !string.IsNullOrEmpty(k.Email)) > 0;
        }
    }
}
