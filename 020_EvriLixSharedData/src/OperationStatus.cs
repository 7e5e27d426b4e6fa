namespace EvriLix.Shared.Data;

/// <summary>
/// Created is 0, so a default value reads as Created.
/// </summary>
public enum OperationStatus
{
  Created,
  Waiting,
  Running,
  Failed,
  Successful,
  Cancelled,
  Aborted,
  RetryScheduled,
  NoOp,
  // The sync engine's operations (018) report these.
  Defined,
  Queued,
  Fatal,
  Finalized,
  Completed
}
