namespace EvriLix.Shared.Data;

public class UploadRetryNeededException : RalveRiaException
{
    /// <summary>
    /// Maps to the RalveRia UploadRetryNeeded error code.
    /// </summary>
    public UploadRetryNeededException(string message)
        : base(message, RalveRiaErrorCode.UploadRetryNeeded) { }
}
