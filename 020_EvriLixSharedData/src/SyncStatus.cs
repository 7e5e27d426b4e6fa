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
  MigrationInProgress
}
