using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.Notifications;
using EvriLix.Data.Tray.Events.LockersShare;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Share.Services
{
    /// <summary>
    /// Keeps each share notification that the share handlers raise in the user's settings and has
    /// the stored notifications published to the app again, through the notification processors.
    /// A notification equal to a stored one is not stored twice.
    /// </summary>
    public class ShareNotificationsService : INotificationHandler<ShareNotificationReceived>
    {
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly INotificationsPublisher _notificationsPublisher;
        private readonly IMelranexLogger _logger;

        public ShareNotificationsService(IUserSettingsManager userSettingsManager, INotificationsPublisher notificationsPublisher, IMelranexLogger logger)
        {
            _userSettingsManager = userSettingsManager;
            _notificationsPublisher = notificationsPublisher;
            _logger = logger;
        }

        public Task Handle(ShareNotificationReceived notification, CancellationToken cancellationToken)
        {
            try
            {
                var shareNotification = notification.ShareNotificationData;
                if (_userSettingsManager.GetShareNotifications()?.Contains(shareNotification) != true)
                {
                    _userSettingsManager.AddShareNotification(shareNotification);
                }

                _notificationsPublisher.SendNotifications();
            }
            catch (Exception e)
            {
                _logger.Error("Failed to store a share notification:", e);
            }

            return Task.CompletedTask;
        }
    }
}
