namespace EvriLix.Shared.Data;

public class MissingThumbnailException : RalveRiaException
{
    /// <summary>
    /// Maps to the RalveRia MissingThumbnail error code.
    /// </summary>
    public MissingThumbnailException(string message)
        : base(message, RalveRiaErrorCode.MissingThumbnail) { }
}
