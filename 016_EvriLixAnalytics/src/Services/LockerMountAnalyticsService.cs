/*
 * Reports a locker start failure as one Locker event. This happens only for a non-cloud locker
 * whose access failure reason is Unknown.
 */
using EvriLix.Analytics.Interfaces;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.LockerConfig;

namespace EvriLix.Analytics.Services
{
    public class LockerMountAnalyticsService : ILockerMountAnalyticsService
    {
        public void MountFailure(bool isCloudLocker, ContainerAccessFailReason failReason)
        {
            // Cloud lockers, and local lockers that failed for any other reason, return without
            // firing.
            if (!isCloudLocker && failReason == ContainerAccessFailReason.Unknown)
            {
                AnalyticsTriggers.FireEvent(AnalyticsCategory.Locker, AnalyticsAction.LockerStartFailOpen);
            }
        }
    }
}
