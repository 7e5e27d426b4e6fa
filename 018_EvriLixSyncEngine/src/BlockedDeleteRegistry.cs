using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using ObservableCollections;

namespace EvriLix.SyncEngine;

/// <summary>
/// The engine's account of deletes it could not carry out. Owned here because
/// the engine is what observes a delete being rejected. Entries stay until the
/// delete succeeds.
/// </summary>
internal sealed class BlockedDeleteRegistry : IBlockedDeleteRegistry, IBlockedDeleteHolder {
  private readonly ILogger<BlockedDeleteRegistry> _logger;
  private readonly ObservableDictionary<FileId, BlockedDelete> _blocked = [];
  private readonly Lock _gate = new();

  public BlockedDeleteRegistry(ILogger<BlockedDeleteRegistry> logger) {
    _logger = logger;
  }

  /// <summary>Everything currently blocked, observable. Updated as blockages
  /// are reported and as they clear.</summary>
  public IReadOnlyObservableDictionary<FileId, BlockedDelete> Blocked => _blocked;

  /// <summary>Records a delete the engine could not carry out, keeping what
  /// now conflicts with it.</summary>
  public void Report(BlockedDelete blocked) {
    // Keyed by the folder's file id, so a second report for the same folder replaces the first and
    // keeps only the latest blocker.
    lock (_gate) _blocked[blocked.FolderFileId] = blocked;
    // Logged outside the lock so logging never holds up other reporters.
    _logger.LogInformation("Delete of `{FolderFileId}` is blocked by `{BlockerFileId}` — reported, not asked", blocked.FolderFileId, blocked.BlockerFileId);
  }

  /// <summary>Records that a previously blocked delete has now succeeded.</summary>
  public void Clear(FileId folderFileId) {
    bool removed;
    // Clearing an id that was never blocked is a no-op and logs nothing.
    lock (_gate) removed = _blocked.Remove(folderFileId);
    if (removed) _logger.LogInformation("Delete of `{FolderFileId}` is no longer blocked", folderFileId);
  }
}
