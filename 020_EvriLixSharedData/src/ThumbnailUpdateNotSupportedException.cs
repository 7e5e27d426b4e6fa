namespace EvriLix.Shared.Data;

public class ThumbnailUpdateNotSupportedException : RalveRiaException
{
    /// <summary>
    /// Maps to the RalveRia ThumbnailUpdateNotSupported error code.
    /// </summary>
    public ThumbnailUpdateNotSupportedException(string message)
        : base(message, RalveRiaErrorCode.ThumbnailUpdateNotSupported) { }
}
