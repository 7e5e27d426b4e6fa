/*
 * Exposes three restart markers from the startup arguments as boolean flags.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.App;

internal class LaunchFlags : ILaunchFlags
{
    private readonly string[] _args;

    public LaunchFlags(LaunchInputs launchInputs)
    {
        _args = launchInputs.StartupArgs;
    }

    public bool IsPostUpdate => Has("PostForcedUpdate");

    public bool IsPostCrash => Has("PostCrash");

    public bool IsPostOutOfMemory => Has("PostOutOfMemory");

    /// <summary>
    /// Matches a whole argument, ignoring case: postcrash sets IsPostCrash, but --PostCrash does
    /// not.
    /// </summary>
    private bool Has(string flag) => _args.Contains(flag, StringComparer.OrdinalIgnoreCase);
}
