namespace EvriLix.Shared.Data;

public class RalveRiaTimeoutException : RalveRiaException
{
    /// <summary>
    /// Maps to the RalveRia Timeout error code.
    /// </summary>
    public RalveRiaTimeoutException(string message)
        : base(message, RalveRiaErrorCode.Timeout) { }
}
