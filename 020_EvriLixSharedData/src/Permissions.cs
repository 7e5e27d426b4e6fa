namespace EvriLix.Shared.Data;

/// <summary>
/// Numbers are explicit, so reordering the declarations keeps each role's value.
/// </summary>
public enum Permissions
{
  None = 0,
  Owner = 1,
  Editor = 2,
  Viewer = 3,
  Dropper = 4,
  Admin = 5,

  // The read-only role under the name that the sync engine's snapshot reads.
  Read = Viewer,

  // The roles under the names that the sync engine's delete and rename callbacks read.
  Full = Owner,
  Write = Editor,
  ReadOnly = Viewer
}
