namespace EvriLix.Data.Enums;

/// <summary>
/// Undefined is 0, the default before a type is known.
/// </summary>
public enum ShareType
{
	Undefined,
	NonExistingUser,
	User,
	Group,

	// Another version's names (the share list): an invitation to join for a person without an account, and a
	// share that waits for a user's answer.
	getAccess = NonExistingUser,
	link = User,

	// Another version's names (054's share accept/reject handlers): a team share (one to many) is a group's,
	// a locker shared with a person a user's.
	OTM = Group,
	Locker = User
}
