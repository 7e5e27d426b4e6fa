namespace EvriLix.Shared.Data;

/// <summary>
/// None is 0, so a default value means no action; values follow declaration order.
/// </summary>
public enum ReconcilerV4Action
{
  None,
  Ignore,
  Excluded,
  AddNode,
  UpdateNode,
  InvalidateLocalData,
  DeleteNode,
  DeleteLocally,
  MoveNodeLocally,
  UpdateAndMoveNodeLocally,
  UpdateAndMoveNodeRemotely,
  Conflict,
  ReuploadAbandoned,
  MergeDirectories,

  // The same values under the names that other versions' callers use.
  Untracked = None
}
