/*
 * Sends accessible-locker analytics at most once per authenticated session. The shared-locker
 * count and the cloud locker version counts are sent together through the two injected services. A
 * flag records that they were sent, and the UserUnauthenticatedMessage handler clears it so that
 * the next login reports again.
 */
using MediatR;
using EvriLix.Analytics.Interfaces;
using EvriLix.Core;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Tray.Events;
using EvriLix.SysTray.Services.Analytics.Contracts;
using EvriLix.SystemBase.Utils;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.SysTray.Services.Analytics
{
    [AppScope(Scope.DEFAULT)]
    public class AdditionalAnalyticsGatherService : IAdditionalAnalyticsService, INotificationHandler<UserUnauthenticatedMessage>
    {
        private readonly ILockersVersionsAnalyticsService _lockersVersionsAnalyticsService;
        private readonly ISharedLockersAnalyticsService _sharedLockersAnalyticsService;

        /// <summary>
        /// Set only after both sends finish. If SendCloudLockersVersions throws, the flag stays
        /// false and the next call sends again.
        /// </summary>
        private bool _areLockerVersionsSubmitted;

        public AdditionalAnalyticsGatherService(ILockersVersionsAnalyticsService lockersVersionsAnalyticsService,
                                                ISharedLockersAnalyticsService sharedLockersAnalyticsService)
        {
            _lockersVersionsAnalyticsService = lockersVersionsAnalyticsService;
            _sharedLockersAnalyticsService = sharedLockersAnalyticsService;
        }

        public async Task SendAccessibleLockersAnalytics(VaultSharableItem[]? items)
        {
            // A null array is skipped without setting the flag, so a later call with real items
            // still reports.
            if (_areLockerVersionsSubmitted || items == null)
            {
                return;
            }

            _sharedLockersAnalyticsService.SendAccessibleLockersInformation(items);
            await _lockersVersionsAnalyticsService.SendCloudLockersVersions(items);

            _areLockerVersionsSubmitted = true;
        }

        public Task Handle(UserUnauthenticatedMessage notification, CancellationToken cancellationToken)
        {
            // Re-enables reporting for the next session.
            _areLockerVersionsSubmitted = false;
            return Task.CompletedTask;
        }
    }
}
