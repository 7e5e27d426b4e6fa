using System.Collections.Immutable;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// Immutable snapshot, so readers can walk parent chains without locking while a newer view is
/// built.
/// </summary>
public sealed class FileIdCacheView {
    /// <summary>
    /// Bounds the parent walk so a cycle in cached entries ends as "not under root" instead of
    /// looping forever.
    /// </summary>
    private const int MaxChainDepth = 512;

    private readonly ImmutableDictionary<FileId, FileIdResolution> _entries;

    public FileIdCacheView(
        ImmutableDictionary<FileId, FileIdResolution> entries,
        ImmutableArray<FileId> pendingSubtrees,
        FileIdCacheGaps gaps
    ) {
        this._entries = entries;
        this.PendingSubtrees = pendingSubtrees;
        this.Gaps = gaps;
    }

    public FileIdCacheGaps Gaps { get; }
    public ImmutableArray<FileId> PendingSubtrees { get; }
    public bool IsComplete => this.Gaps == FileIdCacheGaps.None;
    private const FileIdCacheGaps ContentMask = FileIdCacheGaps.NotBuilt
      | FileIdCacheGaps.UnreadableDirectory
      | FileIdCacheGaps.PendingSubtree;

    /// <summary>
    ///     True when the cache is missing content that could hold data under the Locker: never
    ///     built, an unlisted directory or an unserved subtree.
    /// </summary>
    public bool HasContentGap => (this.Gaps & FileIdCacheView.ContentMask) != 0;

    /// <summary>
    ///     What the cache knows of the identity on its own, without walking the chain to the root. An
    ///     identity can be Live here and not under the Locker.
    /// </summary>
    public FileIdResolution Resolve(FileId fileId) => this._entries.TryGetValue(fileId, out FileIdResolution resolution)
        ? resolution
        : FileIdResolution.Unknown;

    /// <summary>
    /// True only if every link up to a self-parented entry is cached and Live; any Unknown or
    /// non-Live link yields false.
    /// </summary>
    public bool IsUnderSyncRoot(FileId directoryFileId) {
        FileId current = directoryFileId;
        for (var depth = 0; depth < FileIdCacheView.MaxChainDepth; depth++) {
            if (!this._entries.TryGetValue(current, out FileIdResolution resolution)
                || resolution.State != FileIdState.Live) {
                return false;
            }

            // An entry that is its own parent is treated as the root and ends the walk.
            if (current == resolution.Parent) {
                return true;
            }

            current = resolution.Parent;
        }

        return false;
    }

    /// <summary>
    /// Shared empty view flagged NotBuilt, so HasContentGap is true and IsUnderSyncRoot is false
    /// for every identity.
    /// </summary>
    public static FileIdCacheView NotBuilt { get; } = new(
        ImmutableDictionary<FileId, FileIdResolution>.Empty,
        ImmutableArray<FileId>.Empty,
        FileIdCacheGaps.NotBuilt);
}

/// <summary>
///     The cache's own knowledge of one identity. <see cref="FileIdState.Unknown" /> means nothing is asserted
///     about the identity, not that it does not exist on the volume.
/// </summary>
public readonly record struct FileIdResolution(FileIdState State, FileId Parent) {
    /// <summary>
    /// Parent is the default FileId and carries no meaning when State is Unknown.
    /// </summary>
    public static FileIdResolution Unknown => new() { State = FileIdState.Unknown, Parent = default };
}
