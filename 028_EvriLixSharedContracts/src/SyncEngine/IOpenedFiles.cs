using EvriLix.Shared.Data;
using ObservableCollections;

namespace EvriLix.Shared.Contracts.SyncEngine;

/// <summary>
/// Tracks files that are currently open by external processes.
/// </summary>
public interface IOpenedFiles
{
    /// <summary>
    /// Keyed by file id plus a numeric value, so one file can hold several open sessions at once.
    /// </summary>
    public ObservableDictionary<(FileId, uint), LockedFileByProcessInfo> OpenedSessions { get; }
}
