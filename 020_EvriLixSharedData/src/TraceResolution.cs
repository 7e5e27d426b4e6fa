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
  Restored,
  // Read by 030's RalveRiaDehydrationGuard; no resolution of the native core maps to it.
  NotInSync
}
