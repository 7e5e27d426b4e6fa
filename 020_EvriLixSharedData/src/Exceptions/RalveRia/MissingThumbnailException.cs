/*
 * Passes its message to the RalveRiaException base with the code fixed to MissingThumbnail.
 */
using EvriLix.Shared.Data.Enums.V4;

namespace EvriLix.Shared.Data.Exceptions.RalveRia;

public class MissingThumbnailException : RalveRiaException
{
    public MissingThumbnailException(string message)
        : base(message, RalveRiaErrorCode.MissingThumbnail) { }
}
