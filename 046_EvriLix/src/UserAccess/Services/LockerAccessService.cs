/*
 * Carries out managing, removing and leaving locker access for the signed-in user, working with
 * the tray share process and reporting results through the event aggregator. RemoveAccess chooses
 * between removing someone else's share and leaving the locker. Each path either acts at once,
 * when the user has turned off its confirmation, or hands the action to a confirmation dialog as a
 * callback. Removing a share marks the list item busy, calls the tray and records analytics. It
 * then publishes the result, clears the busy flag and refreshes the share badges, in that order.
 * Leaving publishes its result whether it succeeded or not.
 */
using Caliburn.Micro;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.Share;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Topics.LockerShare;
using EvriLix.Core.UserSession;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.Logging;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.ShareUI.Messages;
using EvriLix.Sidebar.Messages;
using EvriLix.SystemBase.Utils;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace EvriLix.UserAccess.Services
{
    [AppScope(Scope.Single, true, AppUsing.Client)]
    public class LockerAccessService : ILockerAccessService
    {
        private readonly ILockerDialogService _lockerDialogService;
        private readonly IMessageDialogService _messageDialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ICurrentUser _currentUser;
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly IShareProcessTrayGrpcService _shareProcessService;
        private readonly ILockerShareEventsService _lockerShareEventsService;
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

        public LockerAccessService(
            IEventAggregator eventAggregator,
            ILockerDialogService lockerDialogService,
            IMessageDialogService messageDialogService,
            ICurrentUser currentUser,
            IUserSettingsManager userSettingsManager,
            IShareProcessTrayGrpcService shareProcessService,
            ILockerShareEventsService lockerShareEventsService)
        {
            _eventAggregator = eventAggregator;
            _lockerDialogService = lockerDialogService;
            _messageDialogService = messageDialogService;
            _currentUser = currentUser;
            _userSettingsManager = userSettingsManager;
            _shareProcessService = shareProcessService;
            _lockerShareEventsService = lockerShareEventsService;
        }

        /// <summary>
        /// Open popups are closed before the locker is checked, so a null locker still closes them.
        /// The not-selected text then reaches the user through the same warning as any other
        /// failure.
        /// </summary>
        public async Task ManageAccess(Locker locker)
        {
            try
            {
                await _eventAggregator.PublishOnUIThreadAsync(new CloseActivePopupMessage());
                if (locker == null)
                    throw new Exception(Strings.LockerIsNotSelected);

                await _lockerDialogService.OpenLockerShareDialog(locker);
            }
            catch (Exception e)
            {
                _messageDialogService.ShowWarningMessage(e.Message, Strings.EvriLixTitle);

                _logger.Error("Failed to manage access", e, MelranexLoggerScope.Empty);
            }
        }

        /// <summary>
        /// Removing one's own access is leaving the locker.
        /// </summary>
        public Task RemoveAccess(Locker locker, SharableItemData shareData)
        {
            // The receiver is compared with the current user's email ignoring case, so a receiver
            // that differs only in letter case still counts as the current user.
            if (!_currentUser.User.Email.EqualsIgnoringCase(shareData.ShareReceiver))
            {
                return RemovePermissions(locker, shareData);
            }

            return LeaveLocker(locker);
        }

        public Task LeaveLocker(Locker locker)
        {
            // A stored preference skips the confirmation. Otherwise the dialog gets the result of
            // ContainerNameUnextended and the leave as a callback.
            if (_userSettingsManager.GetNoConfirmationForLeaveLocker())
            {
                return RemoveFromACL(locker);
            }

            return _lockerDialogService.ShowLeaveLockerConfirmationDialog(locker.ContainerNameUnextended(), () => RemoveFromACL(locker));
        }

        private Task RemovePermissions(Locker locker, SharableItemData shareData)
        {
            // Makes the same choice as LeaveLocker, driven by the share-removal preference, and
            // the dialog is shown the receiver.
            if (_userSettingsManager.GetNoConfirmationForShareRemoval())
            {
                return RemoveShare(locker, shareData);
            }

            return _lockerDialogService.ShowRemoveLockerAccessConfirmationDialog(locker, shareData.ShareReceiver, () => RemoveShare(locker, shareData));
        }

        /// <summary>
        /// A group's share is removed by its folder, a person's by address; the tray finds the key.
        /// </summary>
        public Task<Result> RemoveUserFromACL(Locker locker, SharableItemData shareData)
        {
            return shareData.Type == ShareType.Group
                ? _shareProcessService.RemoveGroupShare(locker.LockerId, shareData.FolderId)
                : _shareProcessService.RemoveUserShare(locker.LockerId, shareData.ShareReceiver);
        }

        private async Task RemoveShare(Locker locker, SharableItemData shareData)
        {
            // The list item is marked busy before the call and cleared only after the result
            // message.
            var email = shareData.ShareReceiver;
            await _eventAggregator.PublishOnUIThreadAsync(new ShareItemBusyChangedMessage(email, true));
            var result = await RemoveUserFromACL(locker, shareData);

            // Analytics are recorded once per removal, before the result message goes out.
            SendRemoveAccessAnalytics(result);

            // Listeners receive the result before the busy flag is cleared, and the badges refresh
            // last, once the item is no longer busy.
            await _eventAggregator.PublishOnUIThreadAsync(new LockerAccessRemoveResultMessage(result, email));
            await _eventAggregator.PublishOnUIThreadAsync(new ShareItemBusyChangedMessage(email, false));
            await _eventAggregator.PublishOnUIThreadAsync(new RefreshShareBadgesMessage());
        }

        private async Task RemoveFromACL(Locker locker)
        {
            // The tray call is awaited before anything is published, so the result message carries
            // the final outcome.
            PublishLockerLeaveResult(await _shareProcessService.LeaveLocker(locker.LockerId), locker);
        }

        private void PublishLockerLeaveResult(Result result, Locker locker)
        {
            // Only a failure shows a warning dialog. The result message below goes out for success
            // and failure alike, so listeners must check Success.
            if (!result.Success)
                _messageDialogService.ShowWarningMessage(Strings.FailedToLeaveLocker, Strings.EvriLixTitle);

            _eventAggregator.PublishOnUIThread(new LockerLeaveResultMessage(result, locker));
        }

        private void SendRemoveAccessAnalytics(Result result)
        {
            // Records exactly one analytics event per removal, either fail or success.
            if (!result.Success)
            {
                _lockerShareEventsService.OwnerRemoveAccessFail();
                return;
            }

            _lockerShareEventsService.OwnerRemoveAccessSuccess();
        }
    }
}
