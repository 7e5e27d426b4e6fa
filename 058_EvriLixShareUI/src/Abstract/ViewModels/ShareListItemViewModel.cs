/*
 * Backs one row of a locker's share list. The constructor turns a share entry into display state,
 * reading its first ACL entry, its status, its type, and whether the receiver is the signed-in
 * user. RemoveAccess and ChangeRole wrap their service calls in a busy state. That state publishes
 * RoleChangeBusyMessage, so rows that receive it set IsBusy and disable their dropdowns until the
 * call ends. Dropdown availability is recomputed whenever busy state or locker permissions change.
 * Subclasses supply the actual role change through ChangeRoleInternal.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Extensions;
using EvriLix.Core.Topics.LockerShare;
using EvriLix.Core.UserSession;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Client.Models;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Logging;
using EvriLix.ShareUI.Enums;
using EvriLix.Data.Extensions;
using EvriLix.ShareUI.Messages;
using EvriLix.ShareUI.Views;
using SharePermission = EvriLix.ShareUI.Enums.SharePermission;
using Resources = EvriLix.ShareUI.Properties.Resources;

namespace EvriLix.ShareUI.Abstract.ViewModels
{
    public abstract class ShareListItemViewModel : Screen, IHandle<CurrentLockerPermissionsClearedMessage>, IHandle<RoleChangeBusyMessage>
    {
        private readonly ILockerAccessService _lockerAccessService;
        private readonly ILockerShareEventsService _lockerShareEventsService;
        private readonly ILockerAllowedActionService _lockerAllowedActionService;
        private readonly IEventAggregator _eventAggregator;
        private readonly bool _initialIsRoleChangeEnabled;

        protected readonly ICurrentUser CurrentUser;
        protected readonly Locker Locker;
        protected SharableItemData ShareData;

        private string _shareReceiver;
        private string _receiverDescription;
        private SharePermission _currentSharePermission;
        private UIShareStatus _shareStatus;
        private bool _isSelf;
        private bool _isLabelVisible;
        private bool _isDropDownVisible;
        private bool _isDropDownEnabled;
        private bool _isRoleChangeEnabled;
        private bool _isBusy;
        private bool _isSelfBusy;

        protected ShareListItemViewModel(ILockerAccessService lockerAccessService, ILockerShareEventsService lockerShareEventsService, ICurrentUser currentUser, ILockerAllowedActionService lockerAllowedActionService, IEventAggregator eventAggregator, Locker locker, SharableItemData shareData, bool isRoleChangeEnabled)
        {
            _lockerAccessService = lockerAccessService;
            _lockerShareEventsService = lockerShareEventsService;
            _lockerAllowedActionService = lockerAllowedActionService;
            _eventAggregator = eventAggregator;
            // Kept so role change can be re-enabled after each ChangeRole, even when the
            // permission is no longer Editor.
            _initialIsRoleChangeEnabled = isRoleChangeEnabled;

            CurrentUser = currentUser;
            Locker = locker;
            ShareData = shareData;

            ShareReceiver = shareData.ShareReceiver;
            // Assumes Acls holds at least one entry; only the first entry decides the shown
            // permission.
            CurrentSharePermission = ConvertToSharePermission(shareData.Acls[0]);
            ShareStatus = ResolveShareStatus(shareData);
            // Must follow the CurrentSharePermission assignment, because it reads that value.
            SetIsRoleChangeEnabled();
            // Counts as self only once confirmed; a pending invite to the user's own email leaves
            // IsSelf false.
            IsSelf = shareData.ShareReceiver == currentUser.User.Email && shareData.Status == ItemShareStatus.confirmed;
            // Owners get a fixed label and everyone else a dropdown, so exactly one of the two is
            // visible.
            IsLabelVisible = CurrentSharePermission == SharePermission.Owner;
            IsDropDownVisible = CurrentSharePermission != SharePermission.Owner;
            // Runs after IsSelf is set, since it reads IsSelf; IsBusy is still false here.
            SetIsDropdownEnabled();
        }

        public string ShareReceiver
        {
            get => _shareReceiver;
            set => Set(ref _shareReceiver, value);
        }

        public string ReceiverDescription
        {
            get => _receiverDescription;
            set => Set(ref _receiverDescription, value);
        }

        public SharePermission CurrentSharePermission
        {
            get => _currentSharePermission;
            set => Set(ref _currentSharePermission, value);
        }

        public UIShareStatus ShareStatus
        {
            get => _shareStatus;
            set => Set(ref _shareStatus, value);
        }

        public bool IsDropDownVisible
        {
            get => _isDropDownVisible;
            set => Set(ref _isDropDownVisible, value);
        }

        public bool IsDropDownEnabled
        {
            get => _isDropDownEnabled;
            set => Set(ref _isDropDownEnabled, value);
        }

        public bool IsLabelVisible
        {
            get => _isLabelVisible;
            set => Set(ref _isLabelVisible, value);
        }

        public bool IsSelf
        {
            get => _isSelf;
            set => Set(ref _isSelf, value);
        }

        public bool IsRoleChangeEnabled
        {
            get => _isRoleChangeEnabled;
            set => Set(ref _isRoleChangeEnabled, value);
        }
        public bool IsBusy
        {
            get => _isBusy;
            set => Set(ref _isBusy, value);
        }

        public bool IsSelfBusy
        {
            get => _isSelfBusy;
            set => Set(ref _isSelfBusy, value);
        }

        public async Task RemoveAccess()
        {
            // Called before the try, so if it throws, no busy message is published.
            _lockerShareEventsService.LeaveLockerShareList();
            try
            {
                // The finally clears busy state even when RemoveAccess throws; the exception still
                // reaches the caller.
                SetBusyState(true);
                await _lockerAccessService.RemoveAccess(Locker, ShareData);
            }
            finally
            {
                SetBusyState(false);
            }
        }

        /// <summary>
        /// Unrecognised values fall back to NotSet like notSet itself. No AclEnum value yields
        /// Manager.
        /// </summary>
        protected static SharePermission ConvertToSharePermission(AclEnum acl)
        {
            switch (acl)
            {
                case AclEnum.owner:
                    return SharePermission.Owner;

                case AclEnum.editor:
                    return SharePermission.Editor;

                case AclEnum.viewer:
                    return SharePermission.Viewer;

                case AclEnum.notSet:
                    return SharePermission.NotSet;

                default:
                    return SharePermission.NotSet;
            }
        }

        /// <summary>
        /// Checks run in order and the first match wins: an owner or a confirmed entry is accepted
        /// whatever its type. An unconfirmed link entry is waiting for a response. A getAccess
        /// entry that is not confirmed shows as invited. Anything else, such as an unconfirmed
        /// entry of another type, is NotSet.
        /// </summary>
        protected static UIShareStatus ResolveShareStatus(SharableItemData itemShareUser)
        {
            if (itemShareUser.Acls[0] == AclEnum.owner || itemShareUser.Status == ItemShareStatus.confirmed)
            {
                return UIShareStatus.AcceptedUser;
            }

            if (itemShareUser.Status == ItemShareStatus.unconfirmed && itemShareUser.Type == ShareType.link)
            {
                return UIShareStatus.WaitingForUserResponse;
            }

            if (itemShareUser.Type == ShareType.getAccess)
            {
                return UIShareStatus.InvitedUserToNL;
            }

            return UIShareStatus.NotSet;
        }

        public async Task ChangeRole(AclEnum role)
        {
            try
            {
                SetBusyState(true);
                await ChangeRoleInternal(role);
            }
            finally
            {
                SetBusyState(false);
                // A subclass may have changed CurrentSharePermission, so role-change availability
                // is re-derived after every attempt, successful or not.
                SetIsRoleChangeEnabled();
            }
        }

        private void SetBusyState(bool isBusy)
        {
            // Not awaited, so this row updates IsSelfBusy and its dropdown without waiting for
            // other handlers of the message.
            _eventAggregator.PublishOnUIThreadAsync(new RoleChangeBusyMessage(isBusy));
            IsSelfBusy = isBusy;
            SetIsDropdownEnabled();
        }

        protected void UpdateReceiverDescription()
        {
            // Accepted users show their permission text; other statuses show the status
            // description instead.
            ReceiverDescription = ShareStatus == UIShareStatus.AcceptedUser ? CreateReceiverDescription() : ShareStatus.ToDescription();
        }

        protected abstract Task ChangeRoleInternal(AclEnum role);

        public Task HandleAsync(RoleChangeBusyMessage message, CancellationToken cancellationToken)
        {
            // Applies busy state from any row's role change or removal, so dropdowns stay disabled
            // while one is running.
            IsBusy = message.IsBusy;
            SetIsDropdownEnabled();
            return Task.CompletedTask;
        }

        public Task HandleAsync(CurrentLockerPermissionsClearedMessage message, CancellationToken cancellationToken)
        {
            // The answer from CanHandleOwnerAccess may have changed, so availability is
            // recomputed.
            SetIsDropdownEnabled();
            return Task.CompletedTask;
        }

        private bool SetIsDropdownEnabled()
        {
            // Example: not busy, no owner-access right, IsSelf true → enabled; IsBusy true →
            // disabled regardless. The returned value is ignored by all callers here.
            return IsDropDownEnabled = !IsBusy && (_lockerAllowedActionService.CanHandleOwnerAccess(Locker) || IsSelf);
        }

        private void SetIsRoleChangeEnabled()
        {
            // Example: created with false and the permission is Editor → true; later Viewer →
            // false.
            IsRoleChangeEnabled = _initialIsRoleChangeEnabled || CurrentSharePermission == SharePermission.Editor;
        }

        private string CreateReceiverDescription()
        {
            if (CurrentSharePermission == SharePermission.Owner)
            {
                return CurrentSharePermission.ToDescription();
            }

            // Non-owners read as the display name followed by the description in parentheses;
            // owners get the description alone.
            return CurrentSharePermission.ToDisplayName() + " (" + CurrentSharePermission.ToDescription() + ")";
        }
    }
}
