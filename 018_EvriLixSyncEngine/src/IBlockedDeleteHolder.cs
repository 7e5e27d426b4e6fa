using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

/// <summary>
/// The engine's side of <see cref="BlockedDeleteRegistry"/>: deletes it could not carry out are
/// reported, and cleared once they succeed.
/// </summary>
internal interface IBlockedDeleteHolder {
  void Report(BlockedDelete blocked);

  void Clear(FileId folderFileId);
}
