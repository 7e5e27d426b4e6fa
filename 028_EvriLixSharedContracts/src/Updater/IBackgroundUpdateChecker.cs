/*
 * Starts the background update check through one parameterless call.
 */
namespace EvriLix.Shared.Contracts.Updater;

public interface IBackgroundUpdateChecker
{
    void InitializeCheck();
}
