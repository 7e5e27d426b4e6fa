/*
 * Confirms removing a locker from the sidebar. The locker arrives through
 * ShowRemoveFromSidebarConfirmationMessage and is kept until the user confirms. RemoveFromSideBar
 * then starts a local delete, publishes a request to drop the locker's removed-share notifications
 * and closes. Closing publishes a CloseDialogWindowMessage before the base close.
 */
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Contracts;
using EvriLix.Data.Client.Abstract;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Lockers;
using EvriLix.FileExplorer.Enums;
using EvriLix.FileExplorer.Messages;
using EvriLix.Services.LockerDialog.Messages;
using CloseDialogWindowMessage = EvriLix.Services.LockerDialog.Messages.CloseDialogWindowMessage;
using ShareNotificationType = EvriLix.Data.Enums.NotificationType;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Services.LockerDialog.ViewModels
{
    [AppScope(scope: Scope.DialogScreen)]
    public class RemoveFromSideBarConfirmationViewModel : LockerDialogBaseViewModel, 
        IHandle<ShowRemoveFromSidebarConfirmationMessage>
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ILockerDeleteService _lockerDeleteService;

        private Locker _locker;

        public RemoveFromSideBarConfirmationViewModel(IEventAggregator eventAggregator, ILockerDeleteService lockerDeleteService)
        {
            _eventAggregator = eventAggregator;
            _lockerDeleteService = lockerDeleteService;
        }

        public void RemoveFromSideBar()
        {
            // The deletion task is discarded, so the dialog closes without waiting for it to
            // finish.
            _ = _lockerDeleteService.DeleteLockerLocally(_locker.LockerId);
            // ShareNotificationType aliases the data-layer NotificationType, keeping it apart from
            // other notification enums.
            _eventAggregator.PublishOnUIThreadAsync(new RemoveNotificationsMessage(_locker.LockerId, ShareNotificationType.RemovedShare));
            Close();
        }

        public override void Close()
        {
            _eventAggregator.PublishOnUIThread(new CloseDialogWindowMessage());
            base.Close();
        }

        /// <summary>
        /// Only stores the locker; it must arrive before the user confirms, since RemoveFromSideBar
        /// reads _locker.LockerId.
        /// </summary>
        public Task HandleAsync(ShowRemoveFromSidebarConfirmationMessage message, CancellationToken cancellationToken)
        {
            _locker = message.Locker;
            return Task.CompletedTask;
        }
    }
}
