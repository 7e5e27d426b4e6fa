namespace EvriLix.Shared.Data;

public class UnreachableAncestorException : RalveRiaException
{
    /// <summary>
    /// Maps to the RalveRia UnreachableAncestor error code.
    /// </summary>
    public UnreachableAncestorException(string message)
        : base(message, RalveRiaErrorCode.UnreachableAncestor) { }
}
