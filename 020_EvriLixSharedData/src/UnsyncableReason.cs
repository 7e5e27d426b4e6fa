namespace EvriLix.Shared.Data;

/// <summary>
/// Values run from 0 in declaration order; reordering changes the stored number.
/// </summary>
public enum UnsyncableReason
{
  ViewerNotInSync,
  SyncRootStowaway,
  SharedRootStowaway,
  SyncFailed,

  // The same reasons under the names that other versions' callers read.
  ReadOnly = ViewerNotInSync, InOriginalLocationNotSynced = SyncRootStowaway, OutsideSyncRoot = SharedRootStowaway
}
