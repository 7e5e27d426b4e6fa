/*
 * Covers the whole life of the user's sync root: setting its user, registering, connecting,
 * validating and repairing, updating and unregistering. It also exposes the root's id, its version
 * and a connection key.
 */
namespace EvriLix.Shared.Contracts.CloudFilter;

public interface ISyncRootManager
{
    long ConnectionKey { get; }

    void SetUser(string userId, string userEmail);

    Task<bool> ValidateAndRepairSyncRoot();

    bool IsRegistered();

    Task Register();

    void Unregister();

    Task Connect();

    Task Disconnect();

    void UnregisterAll();

    Version GetSyncRootVersion();

    string GetSyncRootId();

    void EnsurePackageAumid();

    Task Update();
}
