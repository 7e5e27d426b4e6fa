namespace EvriLix.Shared.Data;

/// <summary>
/// Running is 0, so a default value reads as Running.
/// </summary>
public enum SyncProviderState
{
  Running,
  Stopped,
  Paused,

  // The same values under the names that other versions' callers use.
  Idle = Running, NotStarted = Stopped,
  // The state before the provider is started.
  Start = Stopped,

  // The state in which the V4 fetch handler refuses hydration.
  TrashModeEnabled = 3
}
