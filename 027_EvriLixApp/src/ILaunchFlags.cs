/*
 * Exposes three read-only flags: post-update, post-crash and post-out-of-memory launches.
 */
namespace EvriLix.App
{
	internal interface ILaunchFlags
	{
		bool IsPostUpdate { get; }
		bool IsPostCrash { get; }
		bool IsPostOutOfMemory { get; }
	}
}
