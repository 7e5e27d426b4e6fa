using System;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// What the cloud filter (and its dedup carrier) knows about a file id — part of the
/// observational FileId knowledge cache's public surface so scope decisions can read it from
/// <c>IFileIdCache.Current</c>. Owned, process-local knowledge, never durable control truth
/// or account authority.
/// </summary>
public enum FileIdState
{
    /// <summary>The cache cannot speak for this id (process start, overflow, recreate,
    /// Degraded, tombstone-mint failure) — asking it never shortcuts to "yes".</summary>
    Unknown = 0,

    /// <summary>Known local — a loaded shell collection answered, a walk found it locally, or
    /// the dedup carrier confirmed a file on disk.</summary>
    Live = 1,

    /// <summary>A surviving tombstone only: the id's last confirmed known-state was a
    /// directory handoff out of a completed, unpruned scope root.</summary>
    MovedOutside = 2,

    // The name that 038's FileIdMap (another version) sets.
    Moved = MovedOutside
}

/// <summary>
/// Blast radius of the current cache generation, exposed so the scope predicate
/// and its writers can consult the generation context.
/// </summary>
[Flags]
public enum FileIdCacheGaps
{
    /// <summary>
    /// No gaps are recorded, so the generation is complete.
    /// </summary>
    None = 0,

    /// <summary>No successful build yet (process start or journal recreate pending).</summary>
    NotBuilt = 1 << 0,

    /// <summary>Journal read failure — no reachable journal state.</summary>
    JournalUnavailable = 1 << 1,

    /// <summary>Events were lost across a EvriLix or mapper interval.</summary>
    JournalTrimmed = 1 << 2,

    /// <summary>Journal recreated; EvriLix-owned tombstones were rebased onto the forced
    /// build, pre-create tombstones dropped.</summary>
    JournalRecreated = 1 << 3,

    /// <summary>A walked directory exceeded the work budget or could not be enumerated cleanly
    /// — the snapshot is incomplete.</summary>
    UnreadableDirectory = 1 << 4,

    /// <summary>An upstream miss/gap recorded during the bounded tree instantiation — the walk
    /// continued so the remaining fallback work could still be discovered.</summary>
    PendingSubtree = 1 << 5,

    // The same gaps under the names that 038's FileIdCache and FileIdMap (another version) set: no journal to follow,
    // a journal recreated, records purged before the cursor, a directory that could not be enumerated, a folder renamed
    // in from outside (its subtree is pending), a map that no build has filled yet.
    NotTrackingChanges = JournalUnavailable,
    JournalReset = JournalRecreated,
    JournalOverrun = JournalTrimmed,
    EnumerationFailed = UnreadableDirectory,
    RenameEdge = PendingSubtree,
    RootMissing = NotBuilt
}
