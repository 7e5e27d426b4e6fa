/*
 * Turns a locker-open notification into an Opened analytics event with a cloud or local
 * secured-locker category, and skips opens caused by switching lockers or by auto-open.
 */
using EvriLix.AnalyticsUI.Interfaces;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Data.Enums;
using EvriLix.SystemBase.Utils;

namespace EvriLix.AnalyticsUI.Services
{
    [AppScope(Scope.Ai, true, AppUsing.ClientInstance)]
    public class LockerOpenAnalyticsService : ILockerOpenAnalyticsService
    {
        private readonly IAnalyticsService _analyticsService;

        public LockerOpenAnalyticsService(IAnalyticsService analyticsService)
        {
            _analyticsService = analyticsService;
        }

        public void OpenLocker(bool isCloudLocker, LockerSource loadSource)
        {
            // Switched and AutoOpen fire nothing, while any other source fires an event; for
            // example, a local locker fires LocalSecuredLocker/Opened.
            switch (loadSource)
            {
                case LockerSource.Switched:
                case LockerSource.AutoOpen:
                    break;
                default:
                    _analyticsService.FireEvent(
                            isCloudLocker ? AnalyticsCategory.CloudSecuredLocker : AnalyticsCategory.LocalSecuredLocker,
                            AnalyticsAction.Opened);

                    break;
            }
        }
    }
}
