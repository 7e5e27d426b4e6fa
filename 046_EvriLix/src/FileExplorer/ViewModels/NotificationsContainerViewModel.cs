using Caliburn.Micro;
using EvriLix.Data.Client.Contracts.Notifications;

namespace EvriLix.FileExplorer.ViewModels
{
    /// <summary>
    /// The notifications drop-down of the command bar: it shows the list that the notification
    /// list service holds (its view sorts it, newest first).
    /// </summary>
    public class NotificationsContainerViewModel : Screen
    {
        private readonly INotificationListService _notificationListService;

        public BindableCollection<INotificationViewModel> Notifications => _notificationListService.Notifications;

        public NotificationsContainerViewModel(INotificationListService notificationListService)
        {
            _notificationListService = notificationListService;
        }
    }
}
