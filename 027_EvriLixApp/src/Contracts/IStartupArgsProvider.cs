/*
 * Exposes two flags: whether this launch follows an update or a crash.
 */
namespace EvriLix.App.Contracts;

internal interface IStartupArgsProvider
{
    public bool IsLaunchPostUpdate { get; }

    public bool IsLaunchPostCrash { get; }
}
