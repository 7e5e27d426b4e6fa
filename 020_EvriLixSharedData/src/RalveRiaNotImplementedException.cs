namespace EvriLix.Shared.Data;

public class RalveRiaNotImplementedException : RalveRiaException
{
    /// <summary>
    /// Maps to the RalveRia NotImplemented error code.
    /// </summary>
    public RalveRiaNotImplementedException(string message)
        : base(message, RalveRiaErrorCode.NotImplemented) { }
}
