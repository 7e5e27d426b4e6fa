/*
 * Keeps the user's share notifications up to date by reacting to notification center share events
 * and to the LockersLoaded and KeyChainMigrated messages. Accept, reject and remove events are
 * stored in user settings and turned into NotificationItem records, and every path ends in
 * SendPendingNotifications. That method merges pending share items from the share service,
 * notifications stored in settings and the items just received, skipping received ones that match
 * an existing entry, and then publishes the list. Nothing is published until the main app is
 * reported running and lockers are loaded, so stored notifications wait for a later trigger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.FileSystem;
using EvriLix.Core.Contracts.Notifications;
using EvriLix.Core.Communication;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Keys;
using EvriLix.Core.Settings;
using EvriLix.Core.UserSession;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Helpers;
using EvriLix.Data.Lockers;
using EvriLix.Data.Tray.Contracts;
using EvriLix.Data.Tray.Events;
using EvriLix.Data.Tray.Events.Lockers;
using EvriLix.Data.Tray.Events.LockersShare;
using EvriLix.Data.Tray.Events.Migration;
using EvriLix.Logging;
using EvriLix.Logging.Interfaces;
using EvriLix.Share.Contracts;
using EvriLix.SystemBase.Utils;

namespace EvriLix.SysTray.Services.Notifications
{
    [AppScope(Scope.Request, true, AppUsing.Isolated)]
    public class NotificationsProcessService : INotificationProcessService,
                                               INotificationHandler<LockersLoaded>,
                                               INotificationHandler<KeyChainMigrated>
    {
        private readonly INotificationCenterClient _notificationCenterClient;
        private readonly INotificationPropagateService _notificationPropagateService;
        private readonly IMounterHelper _mounterHelper;
        private readonly ICommunicationService _communicationService;
        private readonly ILockersLoadService _lockersLoadService;
        private readonly IItemKeyService _itemKeyService;
        private readonly IItemShareService _itemShareService;
        private readonly IMediator _mediator;
        private readonly ITrayLockerManager _trayLockerManager;
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly CurrentUser _currentUser;
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

        public NotificationsProcessService(INotificationCenterClient notificationCenterClient,
                                           INotificationPropagateService notificationPropagateService,
                                           IMounterHelper mounterHelper,
                                           ICommunicationService communicationService,
                                           ILockersLoadService lockersLoadService,
                                           IItemKeyService itemKeyService,
                                           IItemShareService itemShareService,
                                           ITrayLockerManager trayLockerManager,
                                           IUserSettingsManager userSettingsManager,
                                           CurrentUser currentUser,
                                           IMediator mediator)
        {
            _notificationCenterClient = notificationCenterClient;
            _notificationPropagateService = notificationPropagateService;
            _mounterHelper = mounterHelper;
            _communicationService = communicationService;
            _lockersLoadService = lockersLoadService;
            _itemKeyService = itemKeyService;
            _itemShareService = itemShareService;
            _currentUser = currentUser;
            _trayLockerManager = trayLockerManager;
            _userSettingsManager = userSettingsManager;
            _mediator = mediator;

            // Share creation carries no items to store, so it only republishes the current list.
            _notificationCenterClient.ItemShareCreateEventReceived += ShareCreatedNotificationReceived;

            _notificationCenterClient.ItemShareRemoveEventReceived += HandleShareRemoveNotification;
            // Accept and reject share one handler and differ only in the status passed.
            _notificationCenterClient.ItemShareAcceptEventReceived += (s, e) => HandleInvitationResponseEvent(s,
                                                                                                              e,
                                                                                                              ItemShareStatusEnum.Accepted);
            _notificationCenterClient.ItemShareRejectEventReceived += (s, e) => HandleInvitationResponseEvent(s,
                                                                                                              e,
                                                                                                              ItemShareStatusEnum.Rejected);
        }

        private async void ShareCreatedNotificationReceived(object sender, List<Guid> e)
        {
            await SendPendingNotifications(Enumerable.Empty<NotificationItem>());
        }

        private async void HandleShareRemoveNotification(object sender, IDictionary<Guid, string> itemsIds)
        {
            // Collects only the entries that belong to other users, which are then handled as
            // Removed notifications.
            var ids = new Dictionary<Guid, string>();
            foreach (var item in itemsIds)
            {
                // An entry whose email matches the current user's is published as
                // OwnLockerAccessRemoved and gets no notification.
                if (item.Value.EqualsIgnoringCase(_currentUser.User.Email))
                {
                    await _mediator.Publish(new OwnLockerAccessRemoved(item.Key));
                }
                else
                {
                    // Each other entry has its item refreshed from the API, is unmounted and has
                    // its earlier notifications removed before it is collected.
                    await _itemKeyService.UpdateItemFromApi(item.Key);
                    await _mounterHelper.Unmount(item.Key, true);

                    ids.Add(item.Key, item.Value);
                    await _notificationPropagateService.RemoveNotifications(item.Key);
                }
            }

            // Runs even when every entry was the current user's; with an empty dictionary it
            // stores nothing and only republishes the list.
            HandleInvitationResponseEvent(sender, ids, ItemShareStatusEnum.Removed);
        }

        private async void HandleInvitationResponseEvent(object sender, IDictionary<Guid, string> itemsIds, ItemShareStatusEnum status)
        {
            foreach (var id in itemsIds)
            {
                // A notification already stored for the same item and status is not stored again,
                // so repeated events leave a single settings entry.
                if (!_userSettingsManager.GetShareNotifications().Any(sn => sn.ItemId == id.Key && sn.Status == status))
                {
                    StoreNotificationInSettings(id, status);
                }
            }

            // The received items are built separately from the stored ones and passed on for
            // merging.
            var receivedNotifications = await GetChangedItems(itemsIds, status);
            await SendPendingNotifications(receivedNotifications);
        }

        /// <summary>
        /// The task is discarded; the async overload catches and logs its own errors.
        /// </summary>
        private void SendPendingNotifications()
        {
            SendPendingNotifications(Enumerable.Empty<NotificationItem>());
        }

        private async Task SendPendingNotifications(IEnumerable<NotificationItem> receivedNotifications)
        {
            try
            {
                var canSendNotif = _communicationService.CheckAppRunning();
                var lockersLoaded = _lockersLoadService.AreLockersLoaded;

                // Returning early drops nothing that was stored: notifications saved in settings
                // are picked up by the next call, such as the one made on LockersLoaded.
                if (!canSendNotif || !lockersLoaded)
                {
                    return;
                }

                var notifications = await _itemShareService.GetPendingItems();
                notifications.AddRange(GetReceivedNotifications());

                // With no pending or stored items, the received ones are published as they are,
                // without the match check.
                if (!notifications.Any())
                {
                    await _notificationPropagateService.PublishNotifications(receivedNotifications.ToArray());
                    return;
                }

                // Received items go in last to first, each only when no entry already in the list
                // matches it by NotificationItemHelper.ItemsMatch, so an item read back from
                // settings is not added again from the event when the two match.
                foreach (var received in receivedNotifications.Reverse())
                {
                    if (notifications.Any(x => NotificationItemHelper.ItemsMatch(x, received)))
                    {
                        continue;
                    }

                    notifications.Add(received);
                }

                await _notificationPropagateService.PublishNotifications(notifications.ToArray());
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to generate pending notifications list:", ex);
            }
        }

        private async Task<List<NotificationItem>> GetChangedItems(IDictionary<Guid, string> changedItems,
                                                                   ItemShareStatusEnum status)
        {
            var items = new List<NotificationItem>();
            foreach (var changedItem in changedItems)
            {
                // Items whose keys cannot be loaded are skipped, so the result can be shorter than
                // the input.
                var keys = await _itemKeyService.GetItem<ItemContainerKeys>(changedItem.Key);
                if (keys.Success)
                {
                    items.Add(GetNotificationItem(
                        status,
                        changedItem.Key,
                        keys.Value.LockerName,
                        changedItem.Value));
                }
            }

            return items;
        }

        /// <summary>
        /// Lists the statuses whose email is treated as the sharer's.
        /// </summary>
        private static bool IsSenderContext(ItemShareStatusEnum status)
        {
            return status == ItemShareStatusEnum.Removed ||
                   status == ItemShareStatusEnum.Revoked ||
                   status == ItemShareStatusEnum.Sent;
        }

        private void StoreNotificationInSettings(KeyValuePair<Guid, string> id, ItemShareStatusEnum status)
        {
            var locker = _trayLockerManager.FindLocker(id.Key);
            // A missing locker is skipped only once lockers are loaded; before that the
            // notification is stored with an empty name, which ProcessNotification fills in later.
            if (locker == null && _lockersLoadService.AreLockersLoaded)
            {
                return;
            }

            _userSettingsManager.AddShareNotification(
                GetNotificationItem(status, id.Key, locker?.ContainerNameUnextended() ?? string.Empty, id.Value),
                true);
        }

        /// <summary>
        /// Example: Removed with a given email puts it in SharerEmail and leaves Email empty, while
        /// Accepted puts it in Email and leaves SharerEmail empty. UpdatedAt is the current UTC
        /// time.
        /// </summary>
        private static NotificationItem GetNotificationItem(ItemShareStatusEnum status, Guid itemId, string lockerName, string email)
        {
            return new NotificationItem
            {
                ItemId = itemId,
                LockerName = lockerName,
                Email = IsSenderContext(status)
                            ? string.Empty
                            : email,
                Status = status,
                UpdatedAt = DateTime.UtcNow,
                IsUser = true,
                SharerEmail = IsSenderContext(status)
                                  ? email
                                  : string.Empty
            };
        }

        private List<NotificationItem> GetReceivedNotifications()
        {
            var notifications = new List<NotificationItem>();

            // A null list from settings yields an empty result.
            if (_userSettingsManager.GetShareNotifications() == null)
            {
                return notifications;
            }

            // The list is copied first because ProcessNotification can remove entries from
            // settings during the loop.
            foreach (var notification in _userSettingsManager.GetShareNotifications().ToArray())
            {
                var notif = ProcessNotification(notification);
                if (notif != null)
                {
                    notifications.Add(notif);
                }
            }

            return notifications;
        }

        private NotificationItem ProcessNotification(NotificationItem notification)
        {
            var lockerName = notification.LockerName;

            // A stored entry without a name is resolved against the loaded lockers, and if its
            // locker is gone the entry is deleted from settings and dropped. Before lockers load,
            // the entry is kept with its empty name.
            if (_lockersLoadService.AreLockersLoaded && string.IsNullOrEmpty(lockerName))
            {
                var locker = _trayLockerManager.FindLocker(notification.ItemId);

                if (locker == null)
                {
                    _userSettingsManager.RemoveShareNotification(notification, true);
                    return null;
                }

                lockerName = locker.ContainerNameUnextended();
            }

            // The published copy carries an empty identity key and only AclEnum.None, whatever the
            // stored entry held.
            return new NotificationItem
            {
                IdentityKeyId = Guid.Empty,
                ItemId = notification.ItemId,
                LockerName = lockerName,
                Email = notification.Email,
                Acls = new[]
                {
                    AclEnum.None
                },
                Status = notification.Status,
                SharerEmail = notification.SharerEmail,
                DeletedAt = notification.DeletedAt,
                UpdatedAt = notification.UpdatedAt,
                IsUser = true
            };
        }

        public Task Handle(LockersLoaded notification, CancellationToken cancellationToken)
        {
            // The send is started without being awaited, so the handler completes at once.
            SendPendingNotifications();

            return Task.CompletedTask;
        }

        public Task Handle(KeyChainMigrated notification, CancellationToken cancellationToken)
        {
            SendPendingNotifications();

            return Task.CompletedTask;
        }
    }
}
