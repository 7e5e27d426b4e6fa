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
	MoveWithoutSafeDelete,
	Share,
	Skip,
	Unfollow,

	// The names that the file-system operations (part 009) read the same values under.
	Move = MoveAsCopyDelete,
	MoveAndOverwrite = MoveWithoutSafeDelete,
	MOVING = MoveAsCopyDelete,
	SERVERSIDEMOVING = MoveWithoutSafeDelete,
	COPYING = Copy,
	CREATING = Create,
	RENAMING = Rename,
	DELETING = Delete,
	PERMANENTDELETING = SafeDelete,
	UNFOLLOWING = Unfollow,

	// The operation types that 046's collision dialog tells apart (values of their own).
	CopyToLocker = Unfollow + 1,
	MoveWithinLocker
}
