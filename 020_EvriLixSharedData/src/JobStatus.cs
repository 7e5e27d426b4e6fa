namespace EvriLix.Shared.Data;

public enum JobStatus
{
    /// <summary>
    /// Created is 0, so a default-initialized status reads as Created.
    /// </summary>
    Created,
    Paused,
    Failed,
    Successful,
    Cancelled,

    // The same states under the names that other versions' callers read.
    InProgress = Created,
    Pending = Created,
    Success = Successful,
    Finished = Successful,
    Failure = Failed,
    Error = Failed,
    Succeeded = Successful,
    Completed = Successful,
    OnHold = Paused,
    Started = InProgress,
}
