using System;

namespace EvriLix.SyncEngine.Core.Decision;

/// <summary>
/// Values are bit flags, so several changes combine; for example ContentChanged | PathChanged
/// equals 6.
/// </summary>
[Flags]
internal enum RemoteChangeType
{
    None             = 0,
    New              = 1 << 0,  // no snapshot after forgetting → fresh file download
    ContentChanged   = 1 << 1,  // different file_version number
    PathChanged      = 1 << 2,  // different path or parent_id
    Deleted          = 1 << 3,  // node missing, is_delete = true, or version = 0
    /// <summary>
    /// The last two flags apply only to folders and are never set for files.
    /// </summary>
    SequenceChanged  = 1 << 4,  // folder only — different child count
    JournalChanged   = 1 << 5,  // folder only — sub-folder structure or child metadata changed
    MarkRemoved      = 1 << 6,  // no node and no mark, but the local item still carries an identity
}
