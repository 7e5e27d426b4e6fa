/*
 * View model that shows the notification list held by the notification list service and mirrors a
 * busy flag. It handles busy-state messages by copying each message's flag into IsBusy, which
 * raises a property change for binding.
 */
using Caliburn.Micro;
using EvriLix.Data.Client.Contracts.Notifications;
using EvriLix.Data.Client.Messages;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.FileExplorer.ViewModels.Legacy
{
    public class LegacyShareNotificationsViewModel :
        Screen,
        IHandle<NotificationsBusyStateChangedMessage>
    {
        private bool isBusy;
        private readonly INotificationListService _notificationListService;

        public LegacyShareNotificationsViewModel(INotificationListService notificationListService)
        {
            _notificationListService = notificationListService;
        }

        public bool IsBusy
        {
            get => isBusy;
            set => Set(ref isBusy, value);
        }

        /// <summary>
        /// Exposes the service's collection directly rather than a copy held by this view model.
        /// </summary>
        public BindableCollection<INotificationViewModel> Notifications => _notificationListService.Notifications;

        /// <summary>
        /// Completes synchronously; Set raises a change notification only when the value actually
        /// differs.
        /// </summary>
        public Task HandleAsync(NotificationsBusyStateChangedMessage message, CancellationToken cancellationToken)
        {
            IsBusy = message.IsBusy;
            return Task.CompletedTask;
        }
    }
}
