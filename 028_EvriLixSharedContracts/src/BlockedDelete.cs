using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// One delete the migration detected failing with <c>ERROR_SHARING_VIOLATION</c>
/// during desync, with the opportunistic-lock holder identified via
/// <c>FltIsVolumeOplocked</c>. A separate background watcher periodically
/// re-checks each entry via <c>FltGetFileIdFromName</c> + <c>32_bit_id_util</c>'s
/// <c>get_process_info</c>; once the lock is gone, it retries the delete and
/// publishes <c>DeleteRetrySucceeded</c> or <c>DeleteRetryStillBlocked</c>.
/// </summary>
public record BlockedDelete
{
    /// <summary>
    /// FolderFileId plus Name locate the entry, since the blocked item itself may not be
    /// addressable by id.
    /// </summary>
    public required FileId FolderFileId { get; init; }
    public required string Name { get; init; }
    public required bool IsDirectory { get; init; }
    /// <summary>
    /// Identifies the lock holder found at detection; the watcher re-checks it before retrying the
    /// delete.
    /// </summary>
    public required FileId BlockerFileId { get; init; }
}
