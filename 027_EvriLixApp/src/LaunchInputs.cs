/*
 * Arguments of this launch plus a stream of later launches' arguments.
 */
using R3;

namespace EvriLix.App;

internal class LaunchInputs
{
    public required string[] StartupArgs { get; init; }
    public required Observable<string[]> SubsequentLaunches { get; init; }
}
