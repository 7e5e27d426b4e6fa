/*
 * Launches the interactive update installer through one parameterless call.
 */
namespace EvriLix.Shared.Contracts.Updater;

public interface IInteractiveUpdateLauncher
{
    void LaunchInstaller();
}
