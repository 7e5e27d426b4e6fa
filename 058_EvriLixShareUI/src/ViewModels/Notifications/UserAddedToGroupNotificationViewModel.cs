/*
 * Shows a notification telling the user they can now reach a group's lockers. It has a fixed
 * header, a badge icon and one OK action that dismisses it. The base class takes the share data
 * and user settings, and this class only fills in the display properties and connects OK to the
 * notification list service.
 */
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
    public class UserAddedToGroupNotificationViewModel : NotificationViewModelBase, INotificationViewModel
    {
        private readonly INotificationListService _notificationListService;

        public UserAddedToGroupNotificationViewModel(
            IUserSettingsManager userSettingsManager,
            INotificationListService notificationListService,
            ShareNotificationData item) : base(item, userSettingsManager)
        {
            _notificationListService = notificationListService;
            InitializeProperties();
        }

        private void OnOkButtonClick()
        {
            // Dismissal is only the removal of this instance from the list service; nothing else
            // changes.
            _notificationListService.RemoveNotification(this);
        }

        private void InitializeProperties()
        {
            Header = ShareUI.Properties.Resources.YouCanAccessGroupLockers;
            Icon = ShareUI.Properties.Resources.LockerNotificationBadge.ToImageSource();

            Actions.Add(new NotificationAction
            {
                Label = Strings.Ok,
                Action = new DelegateCommand(OnOkButtonClick)
            });
        }
    }
}
