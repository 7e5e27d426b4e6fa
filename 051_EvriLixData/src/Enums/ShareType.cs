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
	link = User
}
