using System.Threading.Tasks;
using EvriLix.Core.Keys;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Share.Contracts;

namespace EvriLix.Share.Services.NotificationProcessors;

/// <summary>
/// Fills in the locker's name on an invitation notification or an answer to one, which the
/// notification center's events carry without it; the name is read from the locker's vault item.
/// A locker that can't be read leaves the notification as it came.
/// </summary>
public class LockerInfoFetchNotificationProcessor : IShareNotificationProcessor
{
    private readonly IItemKeyService _itemKeyService;

    public LockerInfoFetchNotificationProcessor(IItemKeyService itemKeyService)
    {
        _itemKeyService = itemKeyService;
    }

    public bool ShouldProcess(ShareNotificationData shareNotification) =>
        string.IsNullOrEmpty(shareNotification.LockerName) &&
        shareNotification.Type is NotificationType.Invited or NotificationType.RejectedInvitation or NotificationType.AcceptedInvitation;

    public async Task<ShareNotificationData> Process(ShareNotificationData shareNotification)
    {
        var lockerData = await _itemKeyService.GetItem<ItemContainerKeys>(shareNotification.ItemId);
        if (lockerData?.Success != true)
        {
            return shareNotification;
        }

        var processed = (ShareNotificationData)shareNotification.Clone();
        processed.LockerName = lockerData.Value.LockerName;
        return processed;
    }
}
