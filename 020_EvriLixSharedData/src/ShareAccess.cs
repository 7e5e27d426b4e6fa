namespace EvriLix.Shared.Data;

/// <summary>
/// Shares numbers 0 to 3 with Permissions, which adds Dropper as 4.
/// </summary>
public enum ShareAccess
{
  None = 0,
  Owner = 1,
  Editor = 2,
  Viewer = 3,
  Admin = 4,

  // The same value under the name that other versions' callers read.
  NoAccess = None
}
