namespace EvriLix.Shared.Data;

public class ConnectivityRequiredException : RalveRiaException
{
    /// <summary>
    /// Maps to the RalveRia ConnectivityRequired error code.
    /// </summary>
    public ConnectivityRequiredException(string message)
        : base(message, RalveRiaErrorCode.ConnectivityRequired) { }
}
