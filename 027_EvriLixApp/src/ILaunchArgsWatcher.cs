/*
 * Declares one parameterless operation, StartWatching, with no return value.
 */
namespace EvriLix.App
{
	internal interface ILaunchArgsWatcher
	{
		void StartWatching();
	}
}
