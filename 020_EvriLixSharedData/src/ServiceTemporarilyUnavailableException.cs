namespace EvriLix.Shared.Data;

public class ServiceTemporarilyUnavailableException : RalveRiaException
{
    /// <summary>
    /// Maps to the RalveRia ServiceTemporarilyUnavailable error code.
    /// </summary>
    public ServiceTemporarilyUnavailableException(string message)
        : base(message, RalveRiaErrorCode.ServiceTemporarilyUnavailable) { }
}
