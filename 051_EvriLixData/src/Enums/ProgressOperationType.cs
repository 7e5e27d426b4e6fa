namespace EvriLix.Data.Enums;

/// <summary>
/// Copy is 0 and the default.
/// </summary>
public enum ProgressOperationType
{
	Copy,
	Move,
	Delete,
	ConvertToLocker
}
