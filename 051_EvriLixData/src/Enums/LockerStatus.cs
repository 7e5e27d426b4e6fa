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
	Deleting,
	/// <summary>The tray's: the locker's folder is gone.</summary>
	Missing,
	Checking,
	NotSynced,
	Scheduled,
	LastSynced,
	ReadOnly,
	/// <summary>The tray's aggregated status when the lockers' states are mixed.</summary>
	NoStatus,
	/// <summary>The tray's: a cloud locker that is not on this machine (unmounted when its access was removed) and can be downloaded.</summary>
	DownloadAvailable,
	/// <summary>Error under the name the tray's aggregated status reads.</summary>
	SyncError = Error,
	/// <summary>The tray icon's names for Offline and for a sync error.</summary>
	NotConnectedToInternet = Offline,
	Warning = SyncError,

	// The statuses that 049's status helper gives a synced locker: own values.
	HyperSynced = DownloadAvailable + 1,
	Uploading,

	// The core's names that 049's sync commands use; a paused locker is an own value.
	NLLockerStatus_Syncing = Syncing,
	NLLockerStatus_Uptodate = UpToDate,
	NLLockerStatus_Offloaded = Offloaded,
	NLLockerStatus_Paused = Uploading + 1,
	/// <summary>Error under the name 049's sync commands set when a locker cannot be mounted or synced.</summary>
	LockError = Error,

	// The locker's folder is locked: its sync settings can't be switched (the sync-settings entries read it).
	FolderLocked = NLLockerStatus_Paused + 1,

	/// <summary>Offline under the name 046's left side bar reads (it hides the aggregated status then).</summary>
	Disconnected = Offline,

	// 046's names: a locker whose folder can't be reached (the tray's Missing), one whose sync needs the user
	// (an error: the sync-failed dialogs), one being deleted, and one being transferred (an own value).
	Unavailable = Missing,
	LockerNotAvailable = Missing,
	RequiresManualAction = Error,
	Shredding = Deleting,
	Transferring = FolderLocked + 1,

	// 046's FileSyncStatusService: a locker whose files still wait to be encrypted (an own value).
	EncryptionRequired = Transferring + 1
}
