/*
 * Tracks the last synced tree version for each locker. The versions are saved and read
 * asynchronously and looked up with TryGetLastSyncedVersion, with Init and Cleanup beside them.
 */
namespace EvriLix.Shared.Contracts.FileTreeManager;

public interface IFileTreeVersionManager
{
    Task SaveLastSyncedFileTreeVersions();

    Task ReadLastSyncedTreeVersions();

    bool TryGetLastSyncedVersion(Guid lockerId, out DateTimeOffset? lastSyncedVersion);

    void Init();

    void Cleanup();
}
