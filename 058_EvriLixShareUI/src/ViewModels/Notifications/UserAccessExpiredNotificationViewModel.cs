using DevExpress.Mvvm;
using EvriLix.Core.Contracts;
using EvriLix.Data.Client.Contracts.Notifications;
using EvriLix.Data.Config;
using EvriLix.ShareUI.Abstract.ViewModels;
using EvriLix.ShareUI.Models;
using EvriLix.SystemBase.Extensions;
using Strings = EvriLix.Data.Languages.Strings;

namespace EvriLix.ShareUI.ViewModels.Notifications
{
    /// <summary>
    /// The user's access to a locker ended without a locker name to show (expired).
    /// </summary>
    public class UserAccessExpiredNotificationViewModel : NotificationViewModelBase, INotificationViewModel
    {
        private readonly INotificationListService _notificationListService;

        public UserAccessExpiredNotificationViewModel(
            IUserSettingsManager userSettingsManager,
            INotificationListService notificationListService,
            ShareNotificationData item) : base(item, userSettingsManager)
        {
            _notificationListService = notificationListService;
            InitializeProperties(item);
        }

        private void OnOkButtonClick()
        {
            _notificationListService.RemoveNotification(this);
        }

        private void InitializeProperties(ShareNotificationData item)
        {
            Header = ShareUI.Properties.Resources.LockerAccessExpired;
            Body = item.ShareReceiver;
            Icon = ShareUI.Properties.Resources.LockerNotificationBadge.ToImageSource();

            Actions.Add(new NotificationAction
            {
                Label = Strings.Ok,
                Action = new DelegateCommand(OnOkButtonClick)
            });
        }
    }
}
