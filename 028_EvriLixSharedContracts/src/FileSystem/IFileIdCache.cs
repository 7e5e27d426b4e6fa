/*
 * Maps FileId to FileId for items under the sync root; Build fills the map and Refresh updates it.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts.FileSystem;

public interface IFileIdCache
{
    public Dictionary<FileId, FileId> ItemsUnderSyncRoot { get; }

    FileId SyncRootFileId { get; }

    void Build();

    void Refresh();
}
