/*
 * Declares one call that reports a failed locker mount with its reason and whether it was a cloud
 * locker.
 */
using EvriLix.Core.LockerConfig;

namespace EvriLix.Analytics.Interfaces
{
    public interface ILockerMountAnalyticsService
    {
        void MountFailure(bool isCloudLocker, ContainerAccessFailReason failReason);
    }
}
