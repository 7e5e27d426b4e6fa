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
	Group,
	// The outcomes that 016's LockerShareEventsService (another version) reports for a typed address.
	Duplicated,
	Existing,
	LockerKeyPassed,
	RemovedContact,
	Success
}
