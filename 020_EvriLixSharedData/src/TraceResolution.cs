namespace EvriLix.Shared.Data;

/// <summary>
/// InPlace is 0, so a default value reads as InPlace.
/// </summary>
public enum TraceResolution
{
  InPlace,
  SoftDeleted,
  HardDeleted,
  Moved,
  Mounted,
  LostAccess,
  NotFound,
  ConnectivityRequired,
  Restored
}
