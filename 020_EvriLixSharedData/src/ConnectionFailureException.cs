namespace EvriLix.Shared.Data;

public class ConnectionFailureException : RalveRiaException
{
    /// <summary>
    /// Maps to the RalveRia ConnectionFailure error code.
    /// </summary>
    public ConnectionFailureException(string message)
        : base(message, RalveRiaErrorCode.ConnectionFailure) { }
}
