/*
 * Drives the dialog for sharing a locker. Show stores the locker and asks for the dialog window to
 * be activated. Each time the view attaches, the input state is reset and the existing shares are
 * loaded in the background into AddedUsers. Typed emails become pending AccessListItemViewModel
 * entries in UsersToAdd after a local format check and a share-validity call.
 * CheckForInvalidEmails then turns their errors into the dialog's ErrorMessage and the
 * IsSharePossible flag. Share sends the pending emails, appends the returned new users and
 * refreshes the share badges. The message handlers keep AddedUsers in step with access removals,
 * busy state and leaving the locker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.AnalyticsUI.Interfaces;
using EvriLix.Client.SDK.Users.Models;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Attributes;
using EvriLix.Core.Contracts.AllowedActions;
using EvriLix.Core.Contracts.Share;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.UserSession;
using EvriLix.Data.Client.Abstract;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Config;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models;
using EvriLix.Lockers.Contracts;
using EvriLix.Security.Contracts.DekManagement;
using EvriLix.Services.LockerDialog.Interfaces;
using EvriLix.Services.LocalSynchronization;
using EvriLix.Share.Contracts;
using EvriLix.ShareUI.Enums;
using EvriLix.Sidebar.Messages;
using EvriLix.UIControls.Interfaces;
using EvriLix.UserAccess.Enums;
using EvriLix.UserAccess.Helpers;
using EvriLix.UserAccess.Messages;
using EvriLix.UserAccess.Models;
using System.Windows.Input;

namespace EvriLix.UserAccess.ViewModels
{
    /// <summary>
    /// Dialog for sharing talleto. Show must run before the view attaches, because
    /// LoadShareItems and IsNewestContainerVersion dereference _locker.
    /// </summary>
    public class AddPeopleToShareViewModel : LockerDialogBaseViewModel, IHandle<LockerLeaveResultMessage>, IHandle<LockerAccessRemoveResultMessage>, IHandle<AccessListItemBusyChangedMessage>
    {
        /// <summary>
        /// Locker names longer than this are cut at the end for TrimmedLockerName.
        /// </summary>
        private const int MAX_LOCKER_CHAR_TO_DISPLAY = 40;
        private readonly CurrentUser _currentUser;

        private string _emailToAdd;
        private SharePermission _permissionsComboItem;
        private readonly ILockerAccessService _lockerAccessService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILockerAllowedActionService _lockerAllowedActionService;
        private readonly ILockerShareStatusService _shareStatusService;
        private readonly IShareCreateService _shareCreateService;
        private readonly IShareProcessService _shareProcessService;
        private readonly IAnalyticsService _analyticsService;
        private readonly ILinkOpener _linkOpener;
        private string _trimmedLockerName;
        private Locker _locker;

        private bool _canHandleUserAccess;
        private bool _isSharePossible;

        public SharePermission PermissionsComboItem
        {
            get => _permissionsComboItem;
            set => Set(ref _permissionsComboItem, value);
        }

        public string TrimmedLockerName
        {
            get => _trimmedLockerName;
            set => Set(ref _trimmedLockerName, value);
        }

        public bool CanHandleUserAccess
        {
            get => _canHandleUserAccess;
            set => Set(ref _canHandleUserAccess, value);
        }

        public bool IsNewestContainerVersion => _locker.HasNewestContainerVersion();

        /// <summary>
        /// Priority order: an outdated container version wins, then read-only access, and otherwise
        /// the owner text. The binding is refreshed only from UpdateReadonlyProperties.
        /// </summary>
        public string WarningText
        {
            get
            {
                if (!IsNewestContainerVersion)
                {
                    return Strings.DisabledShareForOlderLockerVersions;
                }

                if (!CanHandleUserAccess)
                {
                    return Strings.AccessManagementWarningReadonly;
                }

                return Strings.AccessManagementWarningOwner;
            }
        }

         public bool IsSharePossible
        {
            get => _isSharePossible;
            set => Set(ref _isSharePossible, value);
        }

        /// <summary>
        /// Each of these ends an email entry. The EmailToAdd setter rejects text ending in one, and
        /// PreviewKeyDown turns the matching keys into Add.
        /// </summary>
        private readonly string[] EmailBreakSymbols = new[] { ";", ",", " " };
        public AccessItemErrorMessage ErrorMessage { get; set; } = new AccessItemErrorMessage();
        /// <summary>
        /// AddedUsers holds people who already have access, sorted in the view by
        /// AccessListItemComparer. UsersToAdd holds pending, not yet shared entries.
        /// </summary>
        public BindableCollection<AccessListItemViewModel> AddedUsers { get; } = new BindableCollection<AccessListItemViewModel>();
        public BindableCollection<AccessListItemViewModel> UsersToAdd { get; } = new BindableCollection<AccessListItemViewModel>();

        public AddPeopleToShareViewModel(
            CurrentUser currentUser,
            ILockerAccessService lockerAccessService,
            IEventAggregator eventAggregator,
            ILockerAllowedActionService lockerAllowedActionService,
            ILockerShareStatusService shareStatusService,
            IShareCreateService shareCreateService,
            IShareProcessService shareProcessService,
            IAnalyticsService analyticsService,
            ILinkOpener linkOpener)
        {
            _currentUser = currentUser;
            _lockerAccessService = lockerAccessService;
            _eventAggregator = eventAggregator;
            _lockerAllowedActionService = lockerAllowedActionService;
            _shareStatusService = shareStatusService;
            _shareCreateService = shareCreateService;
            _shareProcessService = shareProcessService;
            _analyticsService = analyticsService;
            _linkOpener = linkOpener;
        }

        /// <summary>
        /// UpdateReadonlyProperties runs before LoadShareItems is started so that
        /// CanHandleUserAccess already matches the current locker when PopulateShareList copies it
        /// into each item. The rest clears any error, input and pending entries, and sets Editor as
        /// the default permission.
        /// </summary>
        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);
            UpdateReadonlyProperties();
            SetError(String.Empty);
            EmailToAdd = String.Empty;
            UsersToAdd.Clear();
            PermissionsComboItem = SharePermission.Editor;
            TrimmedLockerName = _locker?.NameUnextended().TruncateEndIfLonger(MAX_LOCKER_CHAR_TO_DISPLAY);
            // Loading runs on a background task, so the dialog is shown before AddedUsers is
            // filled.
            TaskRunner.Run(LoadShareItems);
        }

        public string EmailToAdd
        {
            get => _emailToAdd;
            set
            {
                // prevent input of break symbols from the user by including them in the text field
                if (EmailEndsWithBreakSymbols(value))
                {
                    return;
                }
                Set(ref _emailToAdd, value);
            }
        }

        /// <summary>
        /// Clears the list first, so a failed fetch leaves AddedUsers empty with the service error
        /// shown.
        /// </summary>
        private async Task LoadShareItems()
        {
            AddedUsers.Clear();
            Result<IEnumerable<NotificationItem>> result = await _shareStatusService.GetShareList(_locker.LockerId);
            if (!result.Success)
            {
                SetError(result.Error);
                return;
            }

            PopulateShareList(result.Value);
        }

        /// <summary>
        /// Blank input is ignored. Validation and its analytics event run before the duplicate
        /// check, so a duplicate still costs a service call. Duplicates are matched
        /// case-insensitively against both pending and existing users. The input box is cleared
        /// whether or not the entry was added.
        /// </summary>
        public async Task Add()
        {
            if (String.IsNullOrWhiteSpace(EmailToAdd))
            {
                return;
            }

            var itemVM = await GetListItemViewModel();
            SendValidationResultAnalytics(itemVM.ShareType);
            if (UsersToAdd.Any(u => u.Email.Equals(EmailToAdd, StringComparison.InvariantCultureIgnoreCase)) ||
                AddedUsers.Any(a => a.Email.EqualsIgnoringCase(EmailToAdd)))
            {
                SetError(Strings.EmailAlreadyAdded);
                EmailToAdd = String.Empty;
                return;
            }

            // Entries with errors are still added, so the user sees them as flagged items.
            // CheckForInvalidEmails decides whether sharing is allowed.
            UsersToAdd.Add(itemVM);
            CheckForInvalidEmails();
            EmailToAdd = String.Empty;
        }

        public void RemoveItem(AccessListItemViewModel item)
        {
            UsersToAdd.Remove(item);
            SendDeleteNewEmailAnalytics(item.ShareType);
            CheckForInvalidEmails();
        }

        /// <summary>
        /// Puts the entry's text back into the input box and removes it from the pending list. It
        /// is validated again on the next Add.
        /// </summary>
        public void MoveEmailToEdit(AccessListItemViewModel item)
        {
            EmailToAdd = item.Email;
            UsersToAdd.Remove(item);
            CheckForInvalidEmails();
        }

        public void OpenLearnMore()
        {
            _linkOpener.ShowShareLearnMore();
        }

        /// <summary>
        /// Only sends the removal. AddedUsers is updated later, when the
        /// LockerAccessRemoveResultMessage handler receives the outcome.
        /// </summary>
        public void RemoveAccess(AccessListItemViewModel item)
        {
            bool unshareSent = _lockerAccessService.RemoveAccess(_locker, item.Email);
            if (unshareSent)
            {
                _analyticsService.FireEvent(AnalyticsCategory.LockerSharing, AnalyticsAction.SharingRemovePersonWithAccess, AnalyticsLabel.SharingRecepientInvitedSuccesfully);
            }
        }

        public async void Share()
        {
            // Text still in the input box is first turned into a pending entry, so it is shared
            // together with the others.
            await Add();

            if (!UsersToAdd.Any())
            {
                SetError(Strings.InvalidEmailsFormat);
                return;
            }

            // True means at least one entry has a blocking (non-warning) error. Entries with only
            // warnings are still shared.
            bool invalidEmailsExist = CheckForInvalidEmails();
            if (invalidEmailsExist)
            {
                return;
            }

            // The chosen permission is stored on the pending items, but only their emails are
            // passed to ShareItem.
            foreach (var item in UsersToAdd)
            {
                item.UserPermission = PermissionsComboItem;
            }

            var result = await _shareCreateService.ShareItem(_locker.LockerId, UsersToAdd.Select(x => x.Email).ToArray());
            if (!result.Success)
            {
                SetError(Strings.FailedToShareLocker);
                return;
            }

            var newSharedUsers = result.Value.Except(AddedUsers, (r, a) => r.Email.EqualsIgnoringCase(a.Email));
            PopulateShareList(newSharedUsers);

            UsersToAdd.Clear();
            SetError(String.Empty);
            UpdateSharesCount();
            IsSharePossible = false;
        }

        public override void Close()
        {
            base.Close();
            // Badges are refreshed on close as well, so removals made in the dialog are reflected.
            UpdateSharesCount();
            _analyticsService.FireEvent(AnalyticsCategory.LockerSharing, AnalyticsAction.SharingCloseWindow);
        }

        private void PopulateShareList(IEnumerable<NotificationItem> itemShareUsers)
        {
            foreach (var item in itemShareUsers)
            {
                // Each item gets the current user's email and the value of CanHandleUserAccess at
                // the time it is created.
                AddedUsers.Add(new AccessListItemViewModel(item, new CurrentUserData
                {
                    CanHandleUserAccess = CanHandleUserAccess,
                    Email = this._currentUser.User.Email
                }));
            }
        }

        private bool EmailEndsWithBreakSymbols(string email)
        {
            foreach (string symbol in EmailBreakSymbols)
            {
                if (email.EndsWith(symbol))
                {
                    return true;
                }
            }
            return false;
        }

        private void UpdateReadonlyProperties()
        {
            CanHandleUserAccess = _lockerAllowedActionService.CanHandleUserAccess(_locker);
            NotifyOfPropertyChange(nameof(WarningText));
        }

        private void SetError(AccessItemErrorMessage error)
        {
            SetError(error.Text, error.TooltipText, error.IsWarning);
        }

        /// <summary>
        /// A null tooltip becomes an empty string, so the Length check in IsPopupIconVisible holds.
        /// ErrorMessage is changed in place, so the change notification has to be raised by hand.
        /// </summary>
        private void SetError(string error, string popupText = null, bool isWarning = false)
        {
            ErrorMessage.Text = error;
            ErrorMessage.TooltipText = popupText ?? "";
            ErrorMessage.IsWarning = isWarning;
            NotifyOfPropertyChange(nameof(ErrorMessage));
        }
        private async Task<AccessListItemViewModel> GetListItemViewModel()
        {
            AccessListItemViewModel itemVM = new AccessListItemViewModel(EmailToAdd, PermissionsComboItem);
            await SetItemErrorMessage(itemVM);
            return itemVM;
        }

        /// <summary>
        /// Rejects a bad format locally without calling the service. In that case ShareType keeps
        /// its default. A failed service call gives an error with a tooltip, and an empty status
        /// list gives EmailValidationFailed. Otherwise ShareType comes from the first status and
        /// the error from the first status that has an ErrorMessage.
        /// </summary>
        private async Task SetItemErrorMessage(AccessListItemViewModel itemVM)
        {
            if (!Guard.IsValidEmail(EmailToAdd))
            {
                itemVM.ErrorMessage = ItemAccessErrorConverter.GetItemErrorMessage(Strings.InvalidEmailsFormat);
                return;
            }

            // check if email exists or shareable
            var emailToValidate = EmailToAdd;
            var retrievedShareStatuses = await _shareProcessService.IsShareValid(new[] { emailToValidate });
            if (!retrievedShareStatuses.Success)
            {
                itemVM.ErrorMessage = ItemAccessErrorConverter.GetItemErrorMessageWithTooltip(retrievedShareStatuses.Error);
                return;
            }

            var shareStatuses = retrievedShareStatuses.Value[emailToValidate];

            // probably we will never reach this code, but this value could be empty or null if the API would work incorrectly,
            // then we shouldn't throw an NRE, but set an error
            var lowestType = shareStatuses.FirstOrDefault();
            if (lowestType == null)
            {
                itemVM.ErrorMessage = ItemAccessErrorConverter.GetItemErrorMessageWithTooltip(Strings.EmailValidationFailed);
                return;
            }

            itemVM.ShareType = lowestType.ShareType;
            itemVM.ErrorMessage = ItemAccessErrorConverter.GetItemErrorMessage(shareStatuses.FirstOrDefault(s => s.ErrorMessage != null));
        }

        private void SendValidationResultAnalytics(ShareType shareType)
        {
            SendAnalyticsByShareStatus(shareType, AnalyticsAction.SharingValidationResult);
        }

        private void SendDeleteNewEmailAnalytics(ShareType shareType)
        {
            SendAnalyticsByShareStatus(shareType, AnalyticsAction.SharingRemovePersonWithoutAccess);
        }

        /// <summary>
        /// ShareType values not listed here fire no event.
        /// </summary>
        private void SendAnalyticsByShareStatus(ShareType shareType, AnalyticsAction action)
        {
            switch (shareType)
            {
                case ShareType.Outdated:
                    _analyticsService.FireEvent(AnalyticsCategory.LockerSharing, action, AnalyticsLabel.SharingRecipientInvalidNotEvriLixUser);
                    break;
                case ShareType.None:
                    _analyticsService.FireEvent(AnalyticsCategory.LockerSharing, action, AnalyticsLabel.SharingRecepientNotSigned);
                    break;
                case ShareType.NotActivated:
                    _analyticsService.FireEvent(AnalyticsCategory.LockerSharing, action, AnalyticsLabel.SharingRecepientNotActivated);
                    break;
                case ShareType.Full:
                    _analyticsService.FireEvent(AnalyticsCategory.LockerSharing, action, AnalyticsLabel.SharingRecepientInvitedSuccesfully);
                    break;
            }
        }

        private void UpdateSharesCount()
        {
            _eventAggregator.PublishOnUIThread(new RefreshShareBadgesMessage());
        }

        /// <summary>
        /// Shows the error of the last pending entry that has one. Any non-warning error blocks
        /// sharing and returns true. Entries without an error give null in the IsWarning test, not
        /// false, so they never block. With only warnings, sharing is possible and the warning
        /// stays shown. With no errors at all, the error text is cleared. Example: one warning
        /// entry and one clean entry give IsSharePossible true, the warning shown, and false
        /// returned.
        /// </summary>
        private bool CheckForInvalidEmails()
        {
            var invalidEmails = UsersToAdd.LastOrDefault(x => x.ErrorMessage != null);
            if (invalidEmails != null)
            {
                SetError(invalidEmails.ErrorMessage);
            }

            if (UsersToAdd.Any(uta => uta.ErrorMessage?.IsWarning == false))
            {
                IsSharePossible = false;
                return true;
            }

            IsSharePossible = UsersToAdd.Count > 0;
            if (UsersToAdd.Any(uta => uta.ErrorMessage != null))
            {
                return false;
            }

            SetError(String.Empty);
            return false;
        }

        /// <summary>
        /// Must run before the view attaches, because OnViewAttached and LoadShareItems read
        /// _locker.
        /// </summary>
        public void Show(Locker locker)
        {
            _locker = locker;
            IsSharePossible = false;

            _eventAggregator
                .PublishOnUIThread(new EvriLix.Services.LockerDialog.Messages.ActivateDialogWindowMessage(this));

            _analyticsService.FireEvent(AnalyticsCategory.LockerSharing, AnalyticsAction.SharingOpenWindows);
        }

        #region Message Handlers
        public void Handle(LockerAccessRemoveResultMessage message)
        {
            if (!message.RemoveResult.Success)
            {
                SetError(Strings.FailedToUnshare);
                return;
            }

            SetError(String.Empty);
            // Matched case-insensitively. If the removed user is not listed, only the error is
            // cleared.
            var userToRemove = AddedUsers.FirstOrDefault(user => user.Email.EqualsIgnoringCase(message.Email));
            if (userToRemove != null)
            {
                AddedUsers.Remove(userToRemove);
            }
        }

        public void Handle(LockerLeaveResultMessage message)
        {
            // A failed leave is ignored here, and the dialog stays open.
            if (message.LeaveResult.Success)
            {
                _eventAggregator.PublishOnUIThread(new EvriLix.Data.Client.Messages.CloseDialogWindowMessage());
            }
        }

        /// <summary>
        /// Return, Space, semicolon and comma commit the typed email and are marked handled, so the
        /// character never reaches the box. Backspace in an empty box pulls the last pending entry
        /// back for editing.
        /// </summary>
        public async void PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                case Key.Space:
                case Key.OemSemicolon:
                case Key.OemComma:
                    await Add();
                    e.Handled = true;
                    break;
                case Key.Back:
                    if (EmailToAdd.Length == 0)
                    {
                        AccessListItemViewModel userToRemove = UsersToAdd.LastOrDefault();
                        if (userToRemove != null)
                        {
                            MoveEmailToEdit(userToRemove);
                            e.Handled = true;
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        public void Handle(AccessListItemBusyChangedMessage message)
        {
            // Unlike the other email lookups, this one uses exact, case-sensitive equality.
            AccessListItemViewModel userToChange = AddedUsers.FirstOrDefault(u => u.Email == message.Email);
            if (userToChange != null)
            {
                userToChange.IsSpinnerActive = message.IsBusy;
            }
        }
        #endregion
    }
}
