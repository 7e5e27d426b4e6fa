/*
 * Holds the bindable list of notification view models and reacts to every change in it. Add,
 * remove and replace methods edit the list. The CollectionChanged handler closes the dropdown when
 * the list is empty, removes a single removed notification from user settings, and publishes a
 * recomputed unread indicator. An UnauthenticatedMessage clears the list.
 */
using Autofac;
using Caliburn.Micro;
using JetBrains.Annotations;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Data.Client.Contracts.Notifications;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Services.Notifications.Contracts;
using EvriLix.ShareUI.Messages;
using EvriLix.SystemBase.Utils;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Services.Notifications {
    [AppScope(Scope.Singleton, true, AppUsing.UI)]
    public class NotificationsListService : INotificationListService, IHandle<UnauthenticatedMessage> {
        /// <summary>
        /// ShareNotificationsChanged is attached to this collection in the constructor, so each
        /// mutation raised through CollectionChanged publishes a fresh indicator.
        /// </summary>
        public BindableCollection<INotificationViewModel> Notifications { get; } = new BindableCollection<INotificationViewModel>();
        private readonly IEventAggregator _eventAggregator;
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly INotificationViewModelFactory _notificationViewModelFactory;

        public NotificationsListService(
            [NotNull] IEventAggregator eventAggregator,
            [NotNull] IUserSettingsManager userSettingsManager,
            [NotNull] INotificationViewModelFactory notificationViewModelFactory
            ) {
            _eventAggregator = eventAggregator;
            _userSettingsManager = userSettingsManager;
            _notificationViewModelFactory = notificationViewModelFactory;
            Notifications.CollectionChanged += ShareNotificationsChanged;
        }

        public void AddNotification([NotNull] INotificationViewModel notification) {
            Notifications.Add(notification);
        }

        public void RemoveNotification([NotNull] INotificationViewModel notification) {
            Notifications.Remove(notification);
        }

        public void RemoveNotificationsForLockerByType(Guid itemId, NotificationType type) {
            // An item matches only when both its item id and its view model type match;
            // RemoveNotificationsForLocker below ignores the type.
            Notifications.RemoveAll(n => n.Notification.ItemId == itemId && n.Type == type);
        }

        public void RemoveNotificationsForLocker(Guid itemId) {
            Notifications.RemoveAll(n => n.Notification.ItemId == itemId);
        }

        /// <summary>
        /// Existing items are replaced in place by new view models built from the map's new values.
        /// Map keys that match no current item are ignored, so this never adds items.
        /// </summary>
        public void UpdateNotifications(KeyValuePair<ShareNotificationData, ShareNotificationData>[] oldToNewMap) {
            // The loop iterates over a snapshot because assigning by index changes the live
            // collection.
            var notificationsCopy = Notifications.ToArray();

            foreach (var notification in notificationsCopy) {
                // When no key matches, FirstOrDefault returns a default pair whose Value is null,
                // and the null check below skips that item.
                var pair = oldToNewMap
                    .FirstOrDefault(n => n.Key.Equals(notification.Notification));

                // The index is looked up in the live list, so -1 skips an item no longer present.
                int index = Notifications.IndexOf(notification);
                if (index != -1 && pair.Value != null) {
                    Notifications[index] = _notificationViewModelFactory.Create(pair.Value);
                }
            }
        }

        private async void ShareNotificationsChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (Notifications.Count == 0) {
                // if the notifications count is 0, close the dropdown
                await _eventAggregator.PublishOnUIThreadAsync(new ToggleNotificationsDropDownMessage {
                    IsDropdownActive = false,
                });
            }

            // Only single-item Remove events clear user settings. Clear raises Reset and index
            // assignment raises Replace, so logging out or updating leaves stored settings
            // untouched.
            if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems.Count == 1) {
                // shares notifications need to be removed from the user settings as well when they are removed from the list
                if (e.OldItems[0] is INotificationViewModel notificationViewModel) {
                    _userSettingsManager.RemoveShareNotifications(
                        notificationViewModel.Notification.ItemId,
                        notificationViewModel.Notification.Type,
                        true);

                }
            }

            await _eventAggregator.PublishOnUIThreadAsync(new UpdateNotificationIndicatorMessage(ResolveIndicator()));
        }

        public Task HandleAsync(UnauthenticatedMessage message, CancellationToken cancellationToken) {
            Notifications.Clear();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Empty gives None, all seen gives NotRead, and any unseen item gives NotSeen; for
        /// example, 3 items with 2 seen give NotSeen.
        /// </summary>
        private NotificationUiIndicator ResolveIndicator() {
            if (Notifications.Count == 0) {
                return NotificationUiIndicator.None;
            }

            if (Notifications.All(n => n.IsSeen)) {
                return NotificationUiIndicator.NotRead;
            }

            return NotificationUiIndicator.NotSeen;
        }
    }
}
