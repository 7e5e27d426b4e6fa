namespace EvriLix.UI.Core;

/// <summary>
/// Sync state that the sync drop-down button presents.
/// </summary>
public enum DropDownStatus
{
    UpToDate,
    Syncing,
    Paused,
    Error,
    Offline,

    // The same states under the names that other versions' callers read.
    Synced = UpToDate, Action = Error,
}
