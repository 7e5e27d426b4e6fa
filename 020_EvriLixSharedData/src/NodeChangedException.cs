namespace EvriLix.Shared.Data;

public class NodeChangedException : RalveRiaException
{
    /// <summary>
    /// Maps to the RalveRia NodeChanged error code.
    /// </summary>
    public NodeChangedException(string message)
        : base(message, RalveRiaErrorCode.NodeChanged) { }
}
