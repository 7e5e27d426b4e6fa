using System.Threading.Tasks;

namespace EvriLix.Data.Tray.Contracts.Cleanup;

/// <summary>
/// Clears the session's data: on sign-out, on lock, and the key chain alone.
/// </summary>
public interface IDataCleanupService
{
    Task CleanUpIfSynced();

    Task CleanupOnLock();

    Task Unauthenticate();

    Task ClearKeyChain();
}
