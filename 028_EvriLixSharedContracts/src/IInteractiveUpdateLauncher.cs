namespace EvriLix.Shared.Contracts;

/// <summary>
/// Launches interactive update installer.
/// </summary>
public interface IInteractiveUpdateLauncher
{
    /// <summary>
    /// Starts the installer in interactive mode.
    /// </summary>
    void LaunchInstaller();
}
