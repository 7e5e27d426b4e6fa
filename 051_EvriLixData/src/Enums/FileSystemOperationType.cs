namespace EvriLix.Data.Enums;

/// <summary>
/// Implicit values start at MoveAsCopyDelete = 0, so a default-initialized field reads as that, not
/// None.
/// </summary>
public enum FileSystemOperationType
{
	MoveAsCopyDelete,
	Copy,
	Create,
	Rename,
	Delete,
	SafeDelete,
	None,
	Cloud,
	MoveWithoutSafeDelete
}
