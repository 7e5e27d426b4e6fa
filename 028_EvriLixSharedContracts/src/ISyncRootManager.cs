/*
 * ISyncRootManager covers registering, connecting, repairing, versioning and identifying a sync
 * root for a user. ISyncRootRegistrar connects and disconnects with cancellation tokens and
 * updates the root.
 */
using System;
using System.Threading.Tasks;

namespace EvriLix.Shared.Contracts;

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

    /// <summary>
    /// Takes a stale connection key and returns whether a connection was recovered.
    /// </summary>
    Task<bool> RecoverConnection(long staleConnectionKey);

    void UnregisterAll();

    Version GetSyncRootVersion();

    string GetSyncRootId();

    void EnsurePackageAumid();

    Task Update();
}

public interface ISyncRootRegistrar
{
    bool IsConnected { get; }

    Task Connect(System.Threading.CancellationToken cancellationToken);

    Task Disconnect(System.Threading.CancellationToken cancellationToken);

    Task UpdateSyncRoot();

    Task RefreshSyncRootIdentity();
}
