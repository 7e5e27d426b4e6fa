using DevExpress.Mvvm;
using System.Threading.Tasks;
using EvriLix.Core.Contracts.Share;
using EvriLix.Core.Contracts;
using EvriLix.Data.Client.Contracts.Notifications;
using EvriLix.Data.Config;
using EvriLix.ShareUI.Abstract.ViewModels;
using EvriLix.ShareUI.Models;
using EvriLix.SystemBase.Extensions;

namespace EvriLix.ShareUI.ViewModels.Notifications
{
    /// <summary>
    /// A locker shared with the user (not through a group), answered like an invitation.
    /// </summary>
    public class LockerSharedNotificationViewModel : NotificationViewModelBase, INotificationViewModel
    {
        private readonly INotificationListService _notificationListService;
        private readonly IShareProcessTrayGrpcService _shareProcessTrayGrpcService;

        public LockerSharedNotificationViewModel(
            IUserSettingsManager userSettingsManager,
            INotificationListService notificationListService,
            IShareProcessTrayGrpcService shareProcessTrayGrpcService,
            ShareNotificationData item) : base(item, userSettingsManager)
        {
            _notificationListService = notificationListService;
            _shareProcessTrayGrpcService = shareProcessTrayGrpcService;
            InitializeProperties(item);
        }

        /// <summary>
        /// The notification goes once the tray has taken the answer; a failed answer leaves it, so
        /// the user can answer again.
        /// </summary>
        private async Task Answer(bool accept)
        {
            var result = accept
                ? await _shareProcessTrayGrpcService.AcceptShare(Notification.ItemId)
                : await _shareProcessTrayGrpcService.DeclineShare(Notification.ItemId);

            if (result.Success)
            {
                _notificationListService.RemoveNotification(this);
            }
        }

        private void InitializeProperties(ShareNotificationData item)
        {
            Header = ShareUI.Properties.Resources.LockerSharedWithYou;
            Body = item.SharerEmail;
            Icon = ShareUI.Properties.Resources.LockerNotificationBadge.ToImageSource();

            Actions.Add(new NotificationAction
            {
                Label = ShareUI.Properties.Resources.Accept,
                Action = new AsyncCommand(() => Answer(true))
            });
            Actions.Add(new NotificationAction
            {
                Label = ShareUI.Properties.Resources.Decline,
                Action = new AsyncCommand(() => Answer(false))
            });
        }
    }
}
