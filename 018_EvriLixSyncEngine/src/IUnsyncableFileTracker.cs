using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

/// <summary>
/// The engine's side of <see cref="UnsyncableFileRegistry"/>: files it could not sync are reported,
/// and cleared or marked resolved once they sync.
/// </summary>
internal interface IUnsyncableFileTracker {
  void Report(FileId fileId, UnsyncableReason reason);

  void Clear(FileId fileId);

  void MarkResolved(FileId fileId);
}
