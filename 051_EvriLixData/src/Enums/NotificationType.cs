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

	// Another version's names (054's share accept/reject handlers): a team share's invitation, and a shared
	// locker that its receiver rejected.
	TeamShareInvite = Invited,
	RejectedByAnotherUser = RejectedInvitation
}
