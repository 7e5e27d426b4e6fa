using System.Threading.Tasks;
using EvriLix.Core.Extensions;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Share.Contracts;

namespace EvriLix.Share.Services.NotificationProcessors;

/// <summary>
/// A removed share of one locker: the notification tells whether the locker is still accessible
/// here (it is not once LockerAccessRemovedHandler has unmounted it, or when it is gone) and
/// takes the locker's name from it.
/// </summary>
public class RemovedAccessNotificationProcessor : IShareNotificationProcessor
{
    private readonly ITrayLockerManager _trayLockerManager;

    public RemovedAccessNotificationProcessor(ITrayLockerManager trayLockerManager)
    {
        _trayLockerManager = trayLockerManager;
    }

    public bool ShouldProcess(ShareNotificationData shareNotification) =>
        shareNotification.Type == NotificationType.RemovedShare;

    public Task<ShareNotificationData> Process(ShareNotificationData shareNotification)
    {
        var locker = _trayLockerManager.FindLocker(shareNotification.ItemId);

        var processed = (ShareNotificationData)shareNotification.Clone();
        processed.IsItemAccessible = locker is not null && !locker.IsNotAccessible;
        if (string.IsNullOrEmpty(processed.LockerName) && locker is not null)
        {
            processed.LockerName = locker.ContainerNameUnextended();
        }

        return Task.FromResult(processed);
    }
}
