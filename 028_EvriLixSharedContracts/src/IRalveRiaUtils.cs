namespace EvriLix.Shared.Contracts;

/// <summary>
/// Provides methods related to development purpose only.
/// </summary>
public interface IRalveRiaUtils
{
    /// <summary>
    /// This method is useful only for development purpose, to test the crash handling.
    /// </summary>
    Task CrashForDebug();
}
