/*
 * View model for one row of an access list, showing a person's email, permission, share status and
 * whether an action icon appears. Rows are built either from raw values or from a notification
 * item plus the current user's data. The notification path derives the permission from the first
 * ACL entry and classifies the share status through ResolveItemType. Bindable properties raise
 * change notifications through Set, while IsIconVisible and IsSelf are fixed at construction.
 */
using System.Linq;
using Caliburn.Micro;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.ShareUI.Enums;
using EvriLix.UserAccess.Enums;
using EvriLix.UserAccess.Models;
using UIShareItemType = EvriLix.ShareUI.Enums.UIShareStatus;

namespace EvriLix.UserAccess.ViewModels
{
    public class AccessListItemViewModel : Screen
    {
        /// <summary>
        /// Nullable so a row can exist without any permission; null is distinct from NotSet.
        /// </summary>
        private SharePermission? _userPermission;
        private bool _isExistingUser;
        private bool _isLockerOwner;
        private UIShareItemType _itemType;

        private string _email;
        private bool _userWithinACL;
        private bool _isSpinnerActive;
        private AccessItemErrorMessage _errorMessage;

        public UIShareItemType ItemType
        {
            get => _itemType;
            set => Set(ref _itemType, value);
        }

        public bool IsExistingUser
        {
            get => _isExistingUser;
            set => Set(ref _isExistingUser, value);
        }

        public bool UserWithinACL
        {
            get => _userWithinACL;
            set => Set(ref _userWithinACL, value);
        }

        public bool IsLockerOwner
        {
            get => _isLockerOwner;
            set => Set(ref _isLockerOwner, value);
        }

        public SharePermission? UserPermission
        {
            get => _userPermission;
            set => Set(ref _userPermission, value);
        }

        public string Email
        {
            get => _email;
            set => Set(ref _email, value);
        }

        public AccessItemErrorMessage ErrorMessage
        {
            get => _errorMessage;
            set => Set(ref _errorMessage, value);
        }
        
        public bool IsSpinnerActive
        {
            get => _isSpinnerActive;
            set => Set(ref _isSpinnerActive, value);
        }

        public bool IsIconVisible { get; private set; }

        public bool IsSelf { get; private set; }

        public ShareType ShareType { get; set; }

        /// <summary>
        /// Chains to the full constructor with defaults, so the row counts as a non-existing user
        /// outside the ACL, with NotSet type and a visible icon.
        /// </summary>
        public AccessListItemViewModel(string email, SharePermission? userPermission) : this(email, userPermission, UIShareItemType.NotSet)
        {
            Email = email;
            UserPermission = userPermission;
        }

        public AccessListItemViewModel(string email, SharePermission? userPermission, UIShareItemType itemType = UIShareItemType.NotSet, bool isExistingUser = false, bool userWithinACL = false)
        {
            Email = email;
            UserPermission = userPermission;
            // Owner status is derived only from the permission, not passed in separately.
            IsLockerOwner = UserPermission == SharePermission.Owner;
            IsExistingUser = isExistingUser;
            ItemType = itemType;
            UserWithinACL = userWithinACL;
            // Rows built from raw values always show the icon; only the notification constructor
            // restricts it.
            IsIconVisible = true;
        }

        /// <summary>
        /// Return a AccessListItemViewModel from an ItemSharedUser
        /// </summary>
        /// <param name="itemShareUser">ShareItem which will be used as reference to create the respective item</param>
        public AccessListItemViewModel(NotificationItem itemShareUser, CurrentUserData currentUserData)
        {
            Email = itemShareUser.Email;
            // Only the first ACL entry decides the permission; a null list gives NotSet.
            UserPermission = ResolveAcl(itemShareUser.Acls?.FirstOrDefault() ?? AclEnum.NotSet);
            IsLockerOwner = UserPermission == SharePermission.Owner;
            IsExistingUser = itemShareUser.IsUser;
            ItemType = ResolveItemType(itemShareUser);
            // A first ACL entry of OWNER counts as inside the ACL even when the status is not
            // Accepted.
            UserWithinACL = (itemShareUser.Status == ItemShareStatusEnum.Accepted) || (itemShareUser.Acls != null && itemShareUser.Acls.FirstOrDefault() == AclEnum.OWNER);
            // Plain string equality, so an email differing only in letter case is not marked as
            // self.
            IsSelf = itemShareUser.Email == currentUserData.Email;
            // Owners never get the icon; any other row gets it when the current user can manage
            // access or the row is their own.
            IsIconVisible = !IsLockerOwner && (currentUserData.CanHandleUserAccess || IsSelf);
        }

        private SharePermission ResolveAcl(AclEnum acl)
        {
            switch (acl)
            {
                case AclEnum.OWNER:
                    return SharePermission.Owner;
                case AclEnum.EDITOR:
                    return SharePermission.Editor;
                case AclEnum.VIEWER:
                    return SharePermission.Viewer;
                // A DELETE entry maps to no permission, the same as unknown values.
                case AclEnum.DELETE:
                    return SharePermission.NotSet;
                default:
                    return SharePermission.NotSet;
            }
        }

        private UIShareItemType ResolveItemType(NotificationItem itemShareUser)
        {
            // Order matters: owner or accepted is checked first, so an accepted non-user is still
            // AcceptedUser rather than InvitedUserToNL.
            if ((itemShareUser.Acls?.FirstOrDefault() == AclEnum.OWNER) || itemShareUser.Status == ItemShareStatusEnum.Accepted)
            {
                return UIShareItemType.AcceptedUser;
            }

            // A pending registered user is waiting for a reply; any non-user falls through to the
            // next check whatever its status.
            if (itemShareUser.Status == ItemShareStatusEnum.Pending && itemShareUser.IsUser)
            {
                return UIShareItemType.WaitingForUserResponse;
            }

            if (!itemShareUser.IsUser)
            {
                return UIShareItemType.InvitedUserToNL;
            }

            // Reached only by registered users whose status is neither Accepted nor Pending and
            // whose first ACL entry is not OWNER.
            return UIShareItemType.NotSet;
        }
    }
}
