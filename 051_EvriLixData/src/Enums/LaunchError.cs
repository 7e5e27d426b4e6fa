/*
 * Reasons a launch can fail; None is zero, so a default LaunchError is None.
 */
namespace EvriLix.Data.Enums
{
	public enum LaunchError
	{
		None,
		InvalidPath,
		SystemFolder,
		UnknownError,
		UnexpectedCommand
	}
}
