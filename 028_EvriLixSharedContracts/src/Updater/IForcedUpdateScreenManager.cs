/*
 * Switches to one of four forced-update screens: in progress, update required, system reboot, or
 * app shutdown. Each call is async and takes an optional cancellation token.
 */
namespace EvriLix.Shared.Contracts.Updater;

public interface IForcedUpdateScreenManager
{
    Task ActivateInProgress(CancellationToken cancellationToken = default);

    Task ActivateRequiredScreen(CancellationToken cancellationToken = default);

    Task ActivateSystemRebootScreen(CancellationToken cancellationToken = default);

    Task ActivateAppShutdownScreen(CancellationToken cancellationToken = default);
}
