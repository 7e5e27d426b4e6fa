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
	PlaceholderChange = 64
}
