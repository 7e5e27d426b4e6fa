namespace EvriLix.Data.Enums;

/// <summary>
/// Undefined is 0, the default before a type is known.
/// </summary>
public enum ShareType
{
	Undefined,
	NonExistingUser,
	User,
	Group
}
