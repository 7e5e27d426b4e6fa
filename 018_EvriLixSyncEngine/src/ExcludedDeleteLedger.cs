using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

/// <summary>
/// Remembers what each deleted path's journal mark said at delete time, so the
/// drive's answer can be judged: the same final error arrives whether the
/// exclude flag hid the item (an own delete) or the delete failed on the
/// remote drive.
/// </summary>
internal sealed class ExcludedDeleteLedger {
  private readonly Lock _gate = new();
  private readonly HashSet<FileId> _excluded = [];

  /// <summary>Records whether this path's mark said excluded at delete time;
  /// false clears a standing memory, because a newer delete of the same path
  /// supersedes what the last one recorded.</summary>
  public void Record(FileId fileId, bool wasExcluded) {
    lock (_gate) {
      // A set rather than a map: only the excluded case needs remembering, and absence reads as
      // not excluded.
      if (wasExcluded) _excluded.Add(fileId);
      else _excluded.Remove(fileId);
    }
  }

  /// <summary>True when the last delete recorded for this path carried an
  /// exclude flag.</summary>
  public bool WasExcluded(FileId fileId) {
    lock (_gate) return _excluded.Contains(fileId);
  }
}
