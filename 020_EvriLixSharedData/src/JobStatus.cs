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
}
