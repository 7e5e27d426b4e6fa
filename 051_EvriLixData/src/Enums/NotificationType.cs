namespace EvriLix.Data.Enums;

/// <summary>
/// Values are positional from PendingNewUser = 0; reordering changes any stored number.
/// </summary>
public enum NotificationType
{
	PendingNewUser,
	Invited,
	RejectedInvitation,
	AcceptedInvitation,
	RemovedShare,
	RemovedGroupAccess,
	GrantedGroupAccess,
	GroupUserRemoved,
	GroupUserAdded,
	// 046's NotificationViewModelFactory: a locker shared with the user or one of the user's groups (this version's
	// tray sends a group's as GrantedGroupAccess).
	LockerSharedWithGroup,

	// Another version's names (054's share accept/reject handlers): a team share's invitation, and a shared
	// locker that its receiver rejected.
	TeamShareInvite = Invited,
	RejectedByAnotherUser = RejectedInvitation,

	// Another version's names (046's NotificationViewModelFactory).
	LockerFirstTimeShared = PendingNewUser,
	LockerShared = Invited,
	OwnerRejectedLockerAccess = RejectedInvitation,
	GroupAccessRemoved = RemovedShare,
	UserGroupAccessRemoved = RemovedGroupAccess,
	UserGroupAccessGranted = GrantedGroupAccess,
	UserRemovedFromGroup = GroupUserRemoved,
	UserAddedToGroup = GroupUserAdded
}
