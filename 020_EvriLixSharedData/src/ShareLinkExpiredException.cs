namespace EvriLix.Shared.Data;

public class ShareLinkExpiredException : RalveRiaException
{
    /// <summary>
    /// Maps to the RalveRia ShareLinkExpired error code.
    /// </summary>
    public ShareLinkExpiredException(string message)
        : base(message, RalveRiaErrorCode.ShareLinkExpired) { }
}
