using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public interface IMigrationModeResolver
{
    /// <summary>
    /// Resolve the migration mode from the JWT cache.
    /// Restarts the process internally if migration mode was resolved for the first time.
    /// Returns true if a restart was triggered (caller should abort startup).
    /// </summary>
    Task<bool> ResolveModeAndRestartIfNeeded(CancellationToken cancellationToken);

    /// <summary>
    /// Refreshes the access token to get the latest migration mode, then
    /// returns null if unchanged or the new mode if it differs.
    /// </summary>
    Task<AppRuntimeMode?> CheckForModeSwitch(CancellationToken cancellationToken);
}
