namespace EvriLix.Shared.Data;

public class InvalidDownloadTagException : RalveRiaException
{
    /// <summary>
    /// Maps to the RalveRia InvalidDownloadTag error code.
    /// </summary>
    public InvalidDownloadTagException(string message)
        : base(message, RalveRiaErrorCode.InvalidDownloadTag) { }
}
