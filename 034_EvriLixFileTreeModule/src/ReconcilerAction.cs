namespace EvriLix.FileTreeModule;

internal enum ReconcilerAction
{
    /// <summary>
    /// None is the default value, so an unset action reads as None.
    /// </summary>
    None,
    /// There is a change in the existing entry but with the same path.
    ChangedLocally, // local mod time != stored local mod time
    /// <summary>
    /// Compared against the stored remote mod time, the remote counterpart of ChangedLocally.
    /// </summary>
    ChangedRemotely, // remote mod time != stored remote mod time
    /// The path of the entry is removed.
    Remove,
    /// There is a change in the existing entry but with a different path.
    Rename,
    /// The path and the contents of the entry has been changed.
    ChangedAndRenamed,
    /// Anything that wasn't on the previous scan. New local files.
    New,
    /// There is a change (either in file path or contents) but the conflicting entities are not a group.
    Conflict,
    /// We can just ignore this item.
    Ignore,
    /// States are outdated and need to be reloaded. Assume nothing has changed.
    Outdated,
    /// This isn't tracked but it's still locked,
    NameCollisionWithUntracked,
    /// <summary>
    /// Like NameCollisionWithUntracked, but the name collides with an abandoned entry.
    /// </summary>
    NameCollisionWithAbandoned,
    /// An abandoned file/folder has been changed. We don't expect this to happen. It can be done by:
    /// - only exporting the file tree and discarding other updates
    /// - directly modifying the file system
    AbandonedModified,
    /// An error occurred while determining one of the members of the trios. This could happen if the local file is gone, but the remote
    /// info for it still exists.
    Error
}
