namespace EvriLix.Shared.Data;

/// <summary>
/// Please see https://learn.microsoft.com/en-us/windows/win32/api/cfapi/ne-cfapi-cf_in_sync_state
/// </summary>
public enum FileInSyncState
{
    /// <summary>
    /// NotInSync is 0 and InSync is 1.
    /// </summary>
    NotInSync,
    InSync,
    /// <summary>
    /// No in-sync state was read for the item (it has no placeholder identity).
    /// </summary>
    Unknown,
    /// <summary>
    /// The name that the sync engine's rename-completed callback reads for NotInSync.
    /// </summary>
    None = NotInSync
}
