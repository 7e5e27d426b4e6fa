namespace EvriLix.Shared.Data;

/// <summary>
/// JobsInProgress is 0, so a default value reads as JobsInProgress.
/// </summary>
public enum SyncState
{
  JobsInProgress,
  Reconciling,
  LostConnection,
  Paused,
  Error,
  OperationsInProgress,
  CacheUpdating,

  // The same values under the names that other versions' callers use.
  SomeJobFailed = Error,
  Failed = Error,

  // The jobs' count watcher sets the jobs-in-progress state under this name (the flag it passes says whether jobs run).
  Idle = JobsInProgress,

  // The init chain holds this while it repairs, scans and first reconciles the tree.
  TREE_UPLOAD = OperationsInProgress,

  // The sync engine's orchestrator reports its pending operations under this name.
  SyncInProgress = OperationsInProgress
}
