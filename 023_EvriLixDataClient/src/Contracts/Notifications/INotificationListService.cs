/*
 * Holds a bindable list of notification view models. It can add or remove one, remove by item id
 * with or without a type filter, and update entries from pairs that map old share data to new.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;

namespace EvriLix.Data.Client.Contracts.Notifications;

public interface INotificationListService
{
    BindableCollection<INotificationViewModel> Notifications { get; }

    void AddNotification(INotificationViewModel notification);

    void RemoveNotification(INotificationViewModel notification);

    void RemoveNotificationsForLockerByType(Guid itemId, NotificationType type);

    void RemoveNotificationsForLocker(Guid itemId);

    void UpdateNotifications(KeyValuePair<ShareNotificationData, ShareNotificationData>[] oldToNewMap);
}
