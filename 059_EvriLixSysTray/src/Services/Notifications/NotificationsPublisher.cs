/*
 * Collects the share notifications stored in user settings, passes each through the first
 * processor that claims it, and publishes the result through the notification propagation service.
 * Publishing is triggered by LockersLoaded, ItemShareCreateEventReceived and UserKeyChainCreated,
 * the last one after new share invitations have been stored into settings. Every publish is
 * skipped while lockers are not yet loaded, and invitations are stored and processed before the
 * settings are read. Deleting notifications removes them from settings and through the propagation
 * service for the same item id and type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.Notifications;
using EvriLix.Core.Settings;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Tray.Contracts;
using EvriLix.Data.Tray.Events;
using EvriLix.Data.Tray.Events.Lockers;
using EvriLix.Data.Tray.Events.NotificationCenter;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.Share.Contracts;
using EvriLix.SystemBase.Utils;
using Array = System.Array;

namespace EvriLix.SysTray.Services.Notifications
{
    [AppScope(Scope.Singleton)]
    public class NotificationsPublisher : INotificationsPublisher,
        INotificationHandler<LockersLoaded>,
        INotificationHandler<UserKeyChainCreated>,
        INotificationHandler<ItemShareCreateEventReceived>
    {
        private readonly INotificationPropagateGrpcService _notificationPropagateGrpcService;
        private readonly ILockersLoadService _lockersLoadService;
        private readonly IShareNotificationProcessor[] _shareNotificationProcessors;
        private readonly ILockerShareStatusService _lockerShareStatusService;
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly IMelranexLogger _logger;
        private readonly IShareInvitationsService _shareInvitationsService;

        public NotificationsPublisher(
            INotificationPropagateGrpcService notificationPropagateGrpcService,
            ILockersLoadService lockersLoadService,
            ILockerShareStatusService lockerShareStatusService,
            IUserSettingsManager userSettingsManager,
            IShareInvitationsService shareInvitationsService,
            IShareNotificationProcessor[] shareNotificationProcessors,
            IMelranexLogger logger)
        {
            _notificationPropagateGrpcService = notificationPropagateGrpcService;
            _lockersLoadService = lockersLoadService;
            _lockerShareStatusService = lockerShareStatusService;
            _userSettingsManager = userSettingsManager;
            _shareNotificationProcessors = shareNotificationProcessors;
            _logger = logger;
            _shareInvitationsService = shareInvitationsService;
        }

        /// <summary>
        /// Starts the asynchronous publish and returns without waiting for it, so callers never see
        /// its errors; those are logged inside SendNotificationsAsync.
        /// </summary>
        public void SendNotifications()
        {
            SendNotificationsAsync();
        }

        public Task DeleteNotifications(Guid itemId, NotificationType type)
        {
            _userSettingsManager.RemoveShareNotifications(itemId, type);

            return _notificationPropagateGrpcService.RemoveNotificationsByType(itemId, type);
        }

        /// <summary>
        /// Invitations are stored and processed before reading the settings so that notifications
        /// they add can be part of this publish; any exception from these steps is logged and the
        /// publish is dropped.
        /// </summary>
        private async Task SendNotificationsAsync()
        {
            try
            {
                if (!_lockersLoadService.AreLockersLoaded)
                {
                    return;
                }

                await _shareInvitationsService.StoreAndProcessInvitations();

                var notifications = await ProcessUserSettingsNotifications();
                await _notificationPropagateGrpcService.PublishNotifications(notifications);
            }
            catch (Exception e)
            {
                _logger.Error("Failed to generate pending notifications list:", e, MelranexLoggerScope.General);
            }
        }

        /// <summary>
        /// A null notification list from settings yields an empty array, which is still published.
        /// Notifications whose processing returns null are dropped: for example three stored
        /// notifications where one processor returns null publish two.
        /// </summary>
        private async Task<ShareNotificationData[]> ProcessUserSettingsNotifications()
        {
            var notifications = new List<ShareNotificationData>();

            if (_userSettingsManager.GetShareNotifications() == null)
            {
                return Array.Empty<ShareNotificationData>();
            }

            foreach (var notification in _userSettingsManager.GetShareNotifications())
            {
                var processed = await ProcessNotification(notification);

                if (processed != null)
                {
                    notifications.Add(processed);
                }
            }

            return notifications.ToArray();
        }

        /// <summary>
        /// Processors are tried in array order and only the first whose ShouldProcess accepts the
        /// notification runs; a notification no processor accepts is published unchanged.
        /// </summary>
        private async Task<ShareNotificationData> ProcessNotification(ShareNotificationData notification)
        {
            var processor = _shareNotificationProcessors.FirstOrDefault(p => p.ShouldProcess(notification));

            if (processor == null)
            {
                return notification;
            }

            return await processor.Process(notification);
        }

        /// <summary>
        /// New invitations are added to settings one by one before publishing; when there are none,
        /// nothing is added and no publish is started.
        /// </summary>
        public async Task Handle(UserKeyChainCreated notification, CancellationToken cancellationToken)
        {
            var newInvitations = await _lockerShareStatusService.GetNewUserShareInvitations();

            if (!newInvitations.Any())
            {
                return;
            }

            foreach (var newShareRequest in newInvitations)
            {
                _userSettingsManager.AddShareNotification(newShareRequest);
            }

            SendNotifications();
        }

        public Task Handle(LockersLoaded notification, CancellationToken cancellationToken)
        {
            SendNotifications();
            return Task.CompletedTask;
        }

        public Task Handle(ItemShareCreateEventReceived notification, CancellationToken cancellationToken)
        {
            SendNotifications();
            return Task.CompletedTask;
        }
    }
}
