using Caliburn.Micro;
using EvriLix.AnalyticsUI.Interfaces;
using EvriLix.Application.Abstract;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.Share;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.UserSession;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Config;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.Logging;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.Popup.Messages;
using EvriLix.Share.Contracts;
using EvriLix.Sidebar.Messages;
using EvriLix.SystemBase.Utils;
using EvriLix.UserAccess.Messages;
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
        private readonly CurrentUser _currentUser;
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly ILockerShareStatusService _shareStatusService;
        private readonly IShareProcessService _shareProcessService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

        public LockerAccessService(
            IEventAggregator eventAggregator,
            ILockerDialogService lockerDialogService,
            IMessageDialogService messageDialogService,
            CurrentUser currentUser,
            IUserSettingsManager userSettingsManager,
            ILockerShareStatusService shareStatusService,
            IShareProcessService shareProcessService,
            IAnalyticsService analyticsService)
        {
            _eventAggregator = eventAggregator;
            _lockerDialogService = lockerDialogService;
            _messageDialogService = messageDialogService;
            _currentUser = currentUser;
            _userSettingsManager = userSettingsManager;
            _shareStatusService = shareStatusService;
            _shareProcessService = shareProcessService;
            _analyticsService = analyticsService;
        }

        /// <summary>
        /// Closes any open popup before anything else, even when no locker is selected. Any
        /// exception, including the null-locker case, is shown to the user as a warning and logged,
        /// not rethrown.
        /// </summary>
        public void ManageAccess(Locker locker)
        {
            try
            {
                _eventAggregator.PublishOnUIThread(new CloseActivePopupMessage());
                if (locker == null)
                    throw new Exception(Strings.LockerIsNotSelected);

                _lockerDialogService.ShowLockerAccessManagementDialog(locker);
            }
            catch (Exception e)
            {
                _messageDialogService.ShowWarningMessage(e.Message, Strings.EvriLixTitle);

                _logger.Error("Failed to manage access", e, MelranexLoggerScope.Empty);
            }
        }

        /// <summary>
        /// Returns true when the email is the current user's own (case-insensitive), which means
        /// leaving the locker. Returns false when another person's access is being removed.
        /// </summary>
        public bool RemoveAccess(Locker locker, string email)
        {
            if (!_currentUser.User.Email.EqualsIgnoringCase(email))
            {
                RemovePermissions(locker, email);
                return false;
            }

            LeaveLocker(locker);
            return true;
        }

        /// <summary>
        /// When the user setting skips confirmation, the user leaves at once. Otherwise
        /// RemoveFromACL is handed to the confirmation dialog.
        /// </summary>
        private void LeaveLocker(Locker locker)
        {
            if (_userSettingsManager.GetNoConfirmationForLeaveLocker())
            {
                RemoveFromACL(locker);
                return;
            }

            _lockerDialogService.ShowLeaveLockerConfirmationDialog(locker, RemoveFromACL);
        }

        /// <summary>
        /// Same pattern as LeaveLocker: the share-removal setting decides whether the dialog is
        /// shown first.
        /// </summary>
        private void RemovePermissions(Locker locker, string email)
        {
            if (_userSettingsManager.GetNoConfirmationForShareRemoval())
            {
                RemoveShare(locker, email);
                return;
            }

            _lockerDialogService.ShowRemoveLockerAccessConfirmationDialog(locker, email, RemoveShare);
        }

        /// <summary>
        /// Only a non-owner entry whose email matches can be removed, so an owner is never matched
        /// here. A failed lookup or no match shows the leave warning and returns a failure with an
        /// empty message.
        /// </summary>
        public async Task<Result> RemoveUserFromACL(Locker locker, string email)
        {
            var shareStatus = await _shareStatusService.GetShareList(locker.LockerId);
            if (!shareStatus.Success)
            {
                _messageDialogService.ShowWarningMessage(Strings.FailedToLeaveLocker, string.Empty);
                return Result.Fail("");
            }

            var item = shareStatus.Value
                .Where(x => x.Email.EqualsIgnoringCase(email) && x.Acls.First() != Data.Enums.AclEnum.Owner)
                .FirstOrDefault();

            if (item is null)
            {
                _messageDialogService.ShowWarningMessage(Strings.FailedToLeaveLocker, string.Empty);
                return Result.Fail("");
            }

            // Exactly one array is non-empty. Registered users are removed by identity key id, and
            // pending invitees by email.
            var removeResult = await _shareProcessService.RemoveShareInvitation(
                locker.LockerId,
                item.IsUser ? new[] { item.IdentityKeyId } : Array.Empty<Guid>(),
                !item.IsUser ? new[] { email } : Array.Empty<string>());

            return removeResult;
        }

        private void RemoveShare(Locker locker, string email)
        {
            // The list item is marked busy before the call and cleared only after the result
            // message. The continuation runs off the UI thread, so every message goes through
            // PublishOnUIThread.
            _eventAggregator.PublishOnUIThread(new AccessListItemBusyChangedMessage(email, true));
            RemoveUserFromACL(locker, email)
                .ContinueWith(result =>
                {
                    SendRemoveAccessAnalytics(result.Result);

                    _eventAggregator.PublishOnUIThread(new LockerAccessRemoveResultMessage(result.Result, email));
                    _eventAggregator.PublishOnUIThread(new AccessListItemBusyChangedMessage(email, false));
                    _eventAggregator.PublishOnUIThread(new RefreshShareBadgesMessage());
                });
        }

        /// <summary>
        /// Leave result is published without waiting on the caller's thread.
        /// </summary>
        private void RemoveFromACL(Locker locker)
        {
            _shareProcessService.LeaveLocker(locker.LockerId)
                .ContinueWith(result => PublishLockerLeaveResult(result.Result, locker));
        }

        /// <summary>
        /// The warning appears only on failure, but the result message is published either way, so
        /// listeners also see failures.
        /// </summary>
        private void PublishLockerLeaveResult(Result result, Locker locker)
        {
            if (!result.Success)
                _messageDialogService.ShowWarningMessage(Strings.FailedToLeaveLocker, Strings.EvriLixTitle);

            _eventAggregator.PublishOnUIThread(new LockerLeaveResultMessage(result, locker));
        }

        private void SendRemoveAccessAnalytics(Result result)
        {
            if (!result.Success)
            {
                _analyticsService.FireEvent(AnalyticsCategory.ManageAccess, AnalyticsAction.ManageAccessFailedToRemoveAccess);
                return;
            }

            _analyticsService.FireEvent(AnalyticsCategory.ManageAccess, AnalyticsAction.ManageAccessRemoveAccessSuccess);
        }
    }
}
