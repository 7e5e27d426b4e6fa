namespace EvriLix.Shared.Data;

public class ActionOverwrittenException : RalveRiaException
{
    /// <summary>
    /// Maps to the RalveRia ActionOverwritten error code.
    /// </summary>
    public ActionOverwrittenException(string message)
        : base(message, RalveRiaErrorCode.ActionOverwritten) { }
}
