namespace EvriLix.Shared.Data;

public class ClockSkewException : RalveRiaException
{
    /// <summary>
    /// Maps to the RalveRia ClockSkew error code.
    /// </summary>
    public ClockSkewException(string message)
        : base(message, RalveRiaErrorCode.ClockSkew) { }
}
