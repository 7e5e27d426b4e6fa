using System.Threading.Tasks;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums;

namespace EvriLix.Shared.Contracts.ApplicationState;

/// <summary>
/// Manager for Application State
/// </summary>
public interface IApplicationStateManager
{
    /// <summary>
    /// Current state
    /// </summary>
    AppState CurrentState { get; }
    
    /// <summary>
    /// Changes state when all managers are done with their state
    /// </summary>
    Task ChangeStateWhenAll(AppState appState);

    /// <summary>
    /// Changes the currentSyncState in CurrentState
    /// </summary>
    /// <param name="syncState">New SyncState</param>
    /// <param name="isActive">True if SyncState is active</param>
    Task ChangeSyncState(SyncState syncState, bool isActive);
}
