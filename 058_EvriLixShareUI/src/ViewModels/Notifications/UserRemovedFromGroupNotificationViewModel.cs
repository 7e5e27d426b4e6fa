/*
 * Shows a notification that the user's access to a group was removed, with the group named in the
 * body from the share receiver field. It offers one action, chosen by whether the shared item is
 * still accessible: an OK that just dismisses, or a remove-from-sidebar command. That command
 * deletes locally every locker the main app manager marks as not accessible and reports each
 * result through the error and share-event services. It dismisses the notification only after
 * every deletion succeeds.
 */
using DevExpress.Mvvm;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Core.Contracts;
using EvriLix.Core.Topics.LockerShare;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.Notifications;
using EvriLix.Data.Config;
using EvriLix.Data.Contracts;
using EvriLix.ShareUI.Abstract.ViewModels;
using EvriLix.ShareUI.Models;
using EvriLix.SystemBase.Extensions;
using Strings = EvriLix.Data.Languages.Strings;

namespace EvriLix.ShareUI.ViewModels.Notifications
{
    public class UserRemovedFromGroupNotificationViewModel : NotificationViewModelBase, INotificationViewModel
    {
        private readonly ILockerDeleteService _lockerDeleteService;
        private readonly IErrorMessageService _errorMessageService;
        private readonly ILockerShareEventsService _lockerShareEventsService;
        private readonly INotificationListService _notificationListService;
        private readonly IMainAppLockerManager _mainAppLockerManager;

        public UserRemovedFromGroupNotificationViewModel(
            INotificationListService notificationListService,
            ILockerDeleteService lockerDeleteService,
            IErrorMessageService errorMessageService,
            ILockerShareEventsService lockerShareEventsService,
            IUserSettingsManager userSettingsManager,
            IMainAppLockerManager mainAppLockerManager,
            ShareNotificationData item) : base(item, userSettingsManager)
        {
            _notificationListService = notificationListService;
            _lockerDeleteService = lockerDeleteService;
            _errorMessageService = errorMessageService;
            _lockerShareEventsService = lockerShareEventsService;
            _mainAppLockerManager = mainAppLockerManager;

            InitializeProperties(item);
        }

        public void OnOkButtonClick()
        {
            _notificationListService.RemoveNotification(this);
        }

        private async Task RemoveFromSideBar()
        {
            // Selects all inaccessible lockers, not just ones linked to this notification; if
            // there are none, the loop is skipped and the notification is dismissed at once.
            var ls = _mainAppLockerManager.Lockers.Where(l => l.IsNotAccessible);
            foreach (var item in ls)
            {
                var result = await _lockerDeleteService.DeleteLockerLocally(item.LockerId);
                // The error text is shown whenever it is present, whatever the Success flag says,
                // so a successful result that carries a message still displays it.
                if (!string.IsNullOrWhiteSpace(result.Error))
                {
                    _errorMessageService.ShowErrorMessage(result.Error);
                }

                if (!result.Success)
                {
                    _lockerShareEventsService.RemoveFromSideBarFail();
                    // Returning here leaves the remaining lockers untouched and keeps the
                    // notification in the list, so the user can run the action again.
                    return;
                }

                _lockerShareEventsService.RemoveFromSideBarSuccess();
            }
            _notificationListService.RemoveNotification(this);
        }

        private void InitializeProperties(ShareNotificationData notificationData)
        {
            Header = ShareUI.Properties.Resources.YourAccessToGroupRemoved;
            Body = string.Format(ShareUI.Properties.Resources.FromGroup, notificationData.ShareReceiver);
            Icon = ShareUI.Properties.Resources.LockerNotificationBadge.ToImageSource();

            // Clearing first ensures the list holds exactly one action after this method runs.
            Actions.Clear();
            if (!notificationData.IsItemAccessible)
            {
                Actions.Add(new NotificationAction
                {
                    Label = ShareUI.Properties.Resources.RemoveFromSidebarButtonText,
                    Action = new AsyncCommand(RemoveFromSideBar)
                });
            }
            else
            {
                Actions.Add(new NotificationAction
                {
                    Label = Strings.Ok,
                    Action = new DelegateCommand(OnOkButtonClick)
                });
            }
        }
    }
}
