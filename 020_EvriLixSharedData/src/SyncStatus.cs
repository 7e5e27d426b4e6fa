namespace EvriLix.Shared.Data;

/// <summary>
/// None is 0 and is the default value.
/// </summary>
public enum SyncStatus
{
  None,
  Locked,
  ShutDown,
  InitFailed,
  MovedIntoRoot,
  MigrationInProgress,

  // The same values under the names that other versions' callers use.
  NlUnavailable = ShutDown, SharedFolderMigration = MovedIntoRoot, ProtectionMigration = MigrationInProgress,
  InSync = None, Unlocked = None,
  // The sync engine's rename callback refuses a move with it.
  UnsuccessfulMoveOperation = MovedIntoRoot
}
