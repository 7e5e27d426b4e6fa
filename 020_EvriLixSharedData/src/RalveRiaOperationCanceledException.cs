namespace EvriLix.Shared.Data;

public class RalveRiaOperationCanceledException : RalveRiaException
{
    /// <summary>
    /// Maps to the RalveRia OperationCancelled error code.
    /// </summary>
    public RalveRiaOperationCanceledException(string message)
        : base(message, RalveRiaErrorCode.OperationCancelled) { }
}
