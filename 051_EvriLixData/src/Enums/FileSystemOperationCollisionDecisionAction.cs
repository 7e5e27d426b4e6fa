/*
 * Choices for resolving a name collision in a file-system operation, numbered from zero in
 * declaration order.
 */
namespace EvriLix.Data.Enums;

public enum FileSystemOperationCollisionDecisionAction
{
	Custom,
	Rename,
	Overwrite,
	Skip,
	Abort,
	Merge,
	Decide,
	None,
	Manual,
	Cancel,
	KeepBoth,
	Replace,
	ProceedWithExisting
}
