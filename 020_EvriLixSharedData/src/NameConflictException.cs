namespace EvriLix.Shared.Data;

public class NameConflictException : RalveRiaException
{
    /// <summary>
    /// Maps to the RalveRia NameConflict error code.
    /// </summary>
    public NameConflictException(string message)
        : base(message, RalveRiaErrorCode.NameConflict) { }
}
