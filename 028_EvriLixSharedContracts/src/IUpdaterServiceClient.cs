/*
 * Opens an updater session, in plain and NoThrow variants, checks for updates, and disables.
 */
using System.Threading.Tasks;

namespace EvriLix.Shared.Contracts;

public interface IUpdaterServiceClient
{
    Task InitializeSession();

    Task InitializeSessionNoThrow();

    Task CheckForUpdates();

    void Disable();
}
