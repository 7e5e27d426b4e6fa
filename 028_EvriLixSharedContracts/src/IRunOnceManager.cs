namespace EvriLix.Shared.Contracts;

/// <summary>
/// Allows to run a one-time scheduled task that is executed after the next restart.
/// It takes precedence over automatic startup entries, enforcing it to run only once.
/// </summary>
public interface IRunOnceManager
{
    /// <summary>
    /// The NoThrow variant swallows registration failures.
    /// </summary>
    void RegisterExecutable(string executablePath, string? arguments = null);

    void RegisterExecutableNoThrow(string executablePath, string? arguments = null);
}
