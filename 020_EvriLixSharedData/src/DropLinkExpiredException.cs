namespace EvriLix.Shared.Data;

public class DropLinkExpiredException : RalveRiaException
{
    /// <summary>
    /// Maps to the RalveRia DropLinkExpired error code.
    /// </summary>
    public DropLinkExpiredException(string message)
        : base(message, RalveRiaErrorCode.DropLinkExpired) { }
}
