namespace EvriLix.Data.Enums;

/// <summary>
/// None is 0, the default for an unset status; other values follow declaration order.
/// </summary>
public enum LockerStatus
{
	None,
	LocalOnly,
	Synced,
	Syncing,
	Offloaded,
	Offline,
	PartiallySynced,
	NotFound,
	WaitingForSync,
	Mixed,
	FixingChecksum,
	Pending,
	UpToDate,
	Error,
	/// <summary>Error under the name the tray's delete service reads.</summary>
	Error_Unknown = Error,
	/// <summary>Set by the tray while it deletes a locker.</summary>
	Deleting
}
