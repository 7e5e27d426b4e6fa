namespace EvriLix.Shared.Data;

/// <summary>
/// Values run from 0 in declaration order; reordering changes the stored number.
/// </summary>
public enum UnsyncableReason
{
  ViewerNotInSync,
  SyncRootStowaway,
  SharedRootStowaway,
  SyncFailed
}
