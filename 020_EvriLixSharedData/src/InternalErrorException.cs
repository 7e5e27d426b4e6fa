namespace EvriLix.Shared.Data;

public class InternalErrorException : RalveRiaException
{
    /// <summary>
    /// Maps to the RalveRia InternalError error code.
    /// </summary>
    public InternalErrorException(string message)
        : base(message, RalveRiaErrorCode.InternalError) { }
}
