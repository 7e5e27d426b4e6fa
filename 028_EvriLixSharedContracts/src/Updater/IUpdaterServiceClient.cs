/*
 * Starts an updater session, either throwing or non-throwing, and checks for updates.
 */
namespace EvriLix.Shared.Contracts.Updater;

public interface IUpdaterServiceClient
{
    Task InitializeSession();

    Task InitializeSessionNoThrow();

    Task CheckForUpdates();
}
