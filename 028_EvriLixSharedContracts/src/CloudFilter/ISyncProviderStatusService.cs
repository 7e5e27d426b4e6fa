using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums.CloudFilter;

namespace EvriLix.Shared.Contracts.CloudFilter;

/// <summary>
/// Provides the capability to set the sync provider's status to the system.
/// </summary>
public interface ISyncProviderStatusService
{
    /// <summary>
    /// Sets the provided <paramref name="status"/> for the sync provider.
    /// </summary>
    /// <param name="status">New <see cref="SyncRootStatus"/> to be set.</param>
    void SetStatus(SyncRootStatus status);
}
