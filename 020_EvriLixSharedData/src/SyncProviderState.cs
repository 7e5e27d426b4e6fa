namespace EvriLix.Shared.Data;

/// <summary>
/// Running is 0, so a default value reads as Running.
/// </summary>
public enum SyncProviderState
{
  Running,
  Stopped
}
