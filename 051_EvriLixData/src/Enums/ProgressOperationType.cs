namespace EvriLix.Data.Enums;

/// <summary>
/// Copy is 0 and the default.
/// </summary>
public enum ProgressOperationType
{
	Copy,
	Move,
	Delete,
	ConvertToLocker,
	/// <summary>The tray's locker conversion reports its progress under this name.</summary>
	Encrypting = ConvertToLocker
}
