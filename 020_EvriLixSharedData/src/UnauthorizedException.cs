namespace EvriLix.Shared.Data;

public class UnauthorizedException : RalveRiaException
{
    /// <summary>
    /// Maps to the RalveRia Unauthorized error code.
    /// </summary>
    public UnauthorizedException(string message)
        : base(message, RalveRiaErrorCode.Unauthorized) { }
}
