using System.Collections.Immutable;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using ChangeReason = EvriLix.Shared.Data.JournalChangeReason;

namespace EvriLix.FileSystem;

// The identity cache's folder map. A batch of journal records folds into an edit taken from the
// committed state, and committing the edit publishes a new view. Sticky gaps and pending marks are
// carried forward outside the entries map.
internal sealed class FileIdMap {
  private FileIdMap.State? _edit;
  private ImmutableDictionary<FileId, FileIdResolution>.Builder? _builder;

  /// <summary>
  /// While an edit is open the count reflects the working builder, so entries added or removed in
  /// this batch are already counted.
  /// </summary>
  public int Count => _builder?.Count ?? _committed.Entries.Count;

  /// <summary>
  /// Mutators go through these accessors so a call outside BeginEdit/CommitEdit throws instead of
  /// writing to the committed state.
  /// </summary>
  private FileIdMap.State Edit => _edit ?? throw new InvalidOperationException("No edit in progress.");
  private ImmutableDictionary<FileId, FileIdResolution>.Builder Builder => _builder ?? throw new InvalidOperationException("No edit in progress.");

  public void BeginEdit() {
    // Pending is copied by Clone, so marks changed during the edit stay invisible to the committed
    // state until commit.
    _edit = _committed.Clone();
    _builder = _committed.Entries.ToBuilder();
  }

  /// <summary>
  /// Throws if no edit is open. After commit both edit fields are null, so reads fall back to the
  /// committed entries.
  /// </summary>
  public FileIdCacheView CommitEdit() {
    var state = Edit;
    state.Entries = Builder.ToImmutable();
    _committed = state;
    _edit = null;
    _builder = null;

    var gaps = state.StickyGaps;
    // Pending reasons are folded into the reported gaps without being made sticky; clearing a
    // pending mark drops its gap from the next view.
    foreach (var gap in state.Pending.Values) {
      gaps |= gap;
    }

    return new FileIdCacheView(state.Entries, [.. state.Pending.Keys], gaps);
  }

  // A rebuild resets the latch: the fresh map covers the whole tree again, and the gaps that latched
  // under the old map have been crossed.
  public void Reset(FileId syncRootFileId) {
    Edit.SyncRootFileId = syncRootFileId;
    Edit.StickyGaps = FileIdCacheGaps.None;

    Edit.Pending.Clear();
    Builder.Clear();

    // The root is stored as its own live parent, so IsLiveContainer accepts children of the root.
    Builder[syncRootFileId] = new FileIdResolution(FileIdState.Live, syncRootFileId);
  }

  public void AddStickyGap(FileIdCacheGaps gap) => Edit.StickyGaps |= gap;

  public void MarkPending(FileId directoryFileId, FileIdCacheGaps reason) => Edit.Pending[directoryFileId] = reason;
  public void ClearPending(FileId directoryFileId) => Edit.Pending.Remove(directoryFileId);
  public bool IsPending(FileId directoryFileId) => Edit.Pending.ContainsKey(directoryFileId);

  // Read the entry as this batch has it — through the working edit once a batch has started one.
  public FileIdResolution Resolve(FileId fileId) {
    if (_builder is { } builder) {
      return builder.TryGetValue(fileId, out var working) ? working : FileIdResolution.Unknown;
    }
    return _committed.Entries.TryGetValue(fileId, out var committed) ? committed : FileIdResolution.Unknown;
  }

  public void AddLive(FileId fileId, FileId parentFileId) => Builder[fileId] = new FileIdResolution(FileIdState.Live, parentFileId);

  // Fold one record — the fileId of a directory created, renamed, or deleted, and that directory's
  // parent — into the working edit. `isDirectory` comes from the journal record the caller already
  // holds; the map stores no per-entry container bit. No-op if the record doesn't change the tree's
  // shape; the caller is racing against the filesystem and a single record may be stale.
  public void Apply(FileId fileId, FileId parentFileId, ChangeReason reason, bool isDirectory) {
    // Compared against the edit's root, which is the one set by the latest Reset in this edit or
    // an earlier one.
    if (fileId == Edit.SyncRootFileId) return;             // root sentinel — never a folder subnode
    if (!isDirectory) return;                     // files are not container nodes; this cache is folders-only

    // Delete is checked first, so a record that carries both create and delete flags counts as a
    // delete.
    if (reason.HasFlag(ChangeReason.FileDelete)) {
      ApplyDelete(fileId);
    } else if (reason.HasFlag(ChangeReason.FileCreate)) {
      // A folder created under a parent the map does not hold as live is left out, keeping the map
      // limited to the tree reachable from the root.
      if (IsLiveContainer(parentFileId)) AddLive(fileId, parentFileId);
    } else if (reason.HasFlag(ChangeReason.RenameNewName)) {
      ApplyRename(fileId, parentFileId, isDirectory);
    }
  }

  private void ApplyRename(FileId fileId, FileId parentFileId, bool isDirectory) {
    // Read before AddLive overwrites the entry, so it reflects whether the folder was already
    // known in this batch.
    var entryLive = Resolve(fileId).State == FileIdState.Live;
    if (IsLiveContainer(parentFileId)) {
      AddLive(fileId, parentFileId);
      // A folder that arrives from elsewhere brings children the map has never seen; the pending
      // mark flags its subtree for expansion.
      if (isDirectory && !entryLive) MarkPending(fileId, FileIdCacheGaps.RenameEdge); // subject arrived from outside (unwatched or absent scope)
    } else if (entryLive) {
      // Renamed to a parent that is not live means moved out of the tree. The entry is kept as
      // Moved rather than removed, so Resolve can tell it apart from Unknown.
      Builder[fileId] = new FileIdResolution(FileIdState.Moved, default);
      ClearPending(fileId);
    }
  }

  private void ApplyDelete(FileId fileId) {
    // Only live entries are removed; a Moved entry stays so later records still see it as moved
    // out.
    if (Resolve(fileId).State != FileIdState.Live) return;

    Builder.Remove(fileId);
    ClearPending(fileId);
  }

  private bool IsLiveContainer(FileId parentFileId) => Resolve(parentFileId).State == FileIdState.Live;

  private sealed class State {
    public ImmutableDictionary<FileId, FileIdResolution> Entries = ImmutableDictionary<FileId, FileIdResolution>.Empty;
    public Dictionary<FileId, FileIdCacheGaps> Pending = [];
    public FileIdCacheGaps StickyGaps;
    public FileId SyncRootFileId;

    public State Clone() => new() {
      Entries = Entries,
      Pending = new Dictionary<FileId, FileIdCacheGaps>(Pending),
      StickyGaps = StickyGaps,
      SyncRootFileId = SyncRootFileId,
    };
  }

  /// <summary>
  /// A fresh map reports RootMissing until the first Reset clears the sticky gaps.
  /// </summary>
  private State _committed = new() {
    StickyGaps = FileIdCacheGaps.RootMissing,
  };
}
