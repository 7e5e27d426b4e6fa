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
	GroupUserAdded
}
