using System;

namespace EvriLix.Shared.Data;

/// <summary>
/// Powers of two so changes combine, e.g. Renamed | Moved is 20.
/// </summary>
[Flags]
public enum FileJournalChangeType
{
	None = 0,
	Added = 1,
	Updated = 2,
	Renamed = 4,
	Deleted = 8,
	Moved = 16,
	AttributeChange = 32,
	PlaceholderChange = 64,

	// The change-journal names ActivityDatabase classifies journal records by.
	FILE_ADD = Added,
	FILE_DELETE = Deleted,
	DATA_CHANGE = Updated,
	BASIC_INFO_CHANGE = AttributeChange,
	RENAME_OLD_NAME = Renamed,
	RENAME_NEW_NAME = Moved,
	SECURITY_CHANGE = 128,

	// The names that 038's journal watcher and ChangeJournalHelpers (another version) set; a reparse-point change has
	// its own bit.
	NoChange = None,
	Created = Added,
	Data = Updated,
	AttributesChanged = AttributeChange,
	ParentIdChange = Moved,
	LinkChanged = 256,

	// The names that 018's JournalEventClassifier reads: a creation or overwrite of data is Created or Data; the
	// watcher drops the old-name half of a rename and sets no hydration or secure-delete change, so those have own bits.
	DataCreation = Created,
	DataOverwrite = Data,
	RenameOldName = 512,
	Hydration = 1024,
	SecureDelete = 2048
}
