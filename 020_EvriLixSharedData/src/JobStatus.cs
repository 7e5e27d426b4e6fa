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

    // A job that has started and not yet ended (the name that other versions' callers read).
    InProgress,

    // The same values under the names that other versions' callers read.
    Succeeded = Successful, Finished = Successful, Completed = Successful, OnHold = Paused, Started = InProgress,
}
