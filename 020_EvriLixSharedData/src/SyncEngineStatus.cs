namespace EvriLix.Shared.Data;

/// <summary>
/// Stopped is 0, so a default value reads as Stopped.
/// </summary>
public enum SyncEngineStatus
{
  Stopped,
  Running,
  Paused,
  PausedOffline,
  // The names the newer SyncEngineManager reports under.
  Inactive = Stopped,
  Active = Running,
  Suspended = Paused,
  AwaitingConnectivity = PausedOffline
}
