namespace EvriLix.Shared.Contracts;

/// <summary>
/// File tree version manager handles file tree version changes and provides callbacks
/// for external components to perform their parts.
/// </summary>
public interface IFileTreeVersionManager
{
    /// <summary>
    /// Mark the current file tree versions as synchronized.
    /// </summary>
    Task SaveLastSyncedFileTreeVersions();

    /// <summary>
    /// Reads locally saved last synced file tree version.
    /// However it only reads missing information from the memory, so make sure to clean it up.
    /// </summary>
    Task ReadLastSyncedTreeVersions();

    /// <summary>
    /// A true result can still carry a null version, so callers check both the result and the
    /// value.
    /// </summary>
    bool TryGetLastSyncedVersion(Guid lockerId, out DateTimeOffset? lastSyncedVersion);

    /// <summary>
    /// Init and Cleanup bracket use; clearing memory before ReadLastSyncedTreeVersions matters,
    /// because that read fills in only entries that are missing.
    /// </summary>
    void Init();

    void Cleanup();
}
