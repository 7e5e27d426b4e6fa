namespace EvriLix.Data.Enums;

/// <summary>
/// Undefined is 0, the default before validation.
/// </summary>
public enum ShareValidationType
{
	Undefined,
	OtherOrganization,
	SameOrganization,
	B2CUser,
	NonExistingUser,
	Group
}
