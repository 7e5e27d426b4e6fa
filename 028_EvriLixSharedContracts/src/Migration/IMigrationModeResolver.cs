/*
 * Resolves the runtime mode, restarting if needed and returning a bool. It also checks for a mode
 * switch and returns an AppRuntimeMode or null.
 */
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums;

namespace EvriLix.Shared.Contracts.Migration;

public interface IMigrationModeResolver
{
    Task<bool> ResolveModeAndRestartIfNeeded(CancellationToken cancellationToken);

    Task<AppRuntimeMode?> CheckForModeSwitch(CancellationToken cancellationToken);
}
