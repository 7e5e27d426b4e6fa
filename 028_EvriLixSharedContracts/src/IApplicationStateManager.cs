/*
 * Exposes the current app state, async changes to it, and a sync state's active flag.
 */
using System.Threading.Tasks;

using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public interface IApplicationStateManager
{
    AppState CurrentState { get; }

    Task ChangeStateWhenAll(AppState appState);

    Task ChangeSyncState(SyncState syncState, bool isActive);
}
