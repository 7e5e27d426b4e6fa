using System.Linq;
using System.Threading.Tasks;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Share.Contracts;

namespace EvriLix.Share.Services.NotificationProcessors;

/// <summary>
/// The user's group access removed (the user left a group, or a group's lockers were unshared):
/// the notification carries the group, not a locker, so its item counts as accessible only while
/// no locker here has been made inaccessible, which the app then offers to remove from the sidebar.
/// </summary>
public class RemovedGroupAccessNotificationProcessor : IShareNotificationProcessor
{
    private readonly ITrayLockerManager _trayLockerManager;

    public RemovedGroupAccessNotificationProcessor(ITrayLockerManager trayLockerManager)
    {
        _trayLockerManager = trayLockerManager;
    }

    public bool ShouldProcess(ShareNotificationData shareNotification) =>
        shareNotification.Type is NotificationType.RemovedGroupAccess or NotificationType.GroupUserRemoved;

    public Task<ShareNotificationData> Process(ShareNotificationData shareNotification)
    {
        var processed = (ShareNotificationData)shareNotification.Clone();
        processed.IsItemAccessible = !_trayLockerManager.Lockers.Any(l => l.IsNotAccessible);

        return Task.FromResult(processed);
    }
}
