using Caliburn.Micro;
using EvriLix.Core.Contracts;
using EvriLix.Data.Client.Abstract;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Lockers;
using EvriLix.FileExplorer.Enums;
using EvriLix.FileExplorer.Messages;
using EvriLix.Services.LockerDialog.Messages;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Services.LockerDialog.ViewModels
{
    [AppScope(scope: Scope.DialogScreen)]
    public class RemoveFromSideBarConfirmationViewModel : LockerDialogBaseViewModel, 
        IHandle<ShowRemoveFromSidebarConfirmationMessage>
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ICloudApp _cloudApp;

        private Locker _locker;

        public RemoveFromSideBarConfirmationViewModel(IEventAggregator eventAggregator, ICloudApp cloudApp)
        {
            _eventAggregator = eventAggregator;
            this._cloudApp = cloudApp;
        }

        public void RemoveFromSideBar()
        {
            // Deletes first, then clears the locker's revoked-access notifications by its
            // LockerId.
            _cloudApp.DeleteLocker(_locker, true);
            // The async publish is not awaited, so Close runs without waiting for notification
            // removal.
            _eventAggregator.PublishOnUIThreadAsync(new RemoveNotificationsMessage(_locker.LockerId, ShareNotificationType.RecipientAccessRevoked));
            Close();
        }

        public override void Close()
        {
            _eventAggregator.PublishOnUIThread(new CloseDialogWindowMessage());
        }

        public void Handle(ShowRemoveFromSidebarConfirmationMessage message)
        {
            // This message must arrive before RemoveFromSideBar; until then _locker is null.
            _locker = message.Locker;
        }
    }
}
