/*
 * Holds an argument array and a first-launch flag, both set by the constructor; init accessors
 * allow no later change.
 */
namespace EvriLix.App.Models;

internal class SingleInstanceLaunchArgs
{
    public SingleInstanceLaunchArgs(string[] arguments, bool isFirstLaunch)
    {
        Arguments = arguments;
        IsFirstLaunch = isFirstLaunch;
    }

    public string[] Arguments { get; init; }

    public bool IsFirstLaunch { get; init; }
}
