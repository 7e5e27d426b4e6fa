/*
 * Passes its message to the RalveRiaException base with the code fixed to InternalError.
 */
using EvriLix.Shared.Data.Enums.V4;

namespace EvriLix.Shared.Data.Exceptions.RalveRia;

public class InternalErrorException : RalveRiaException
{
    public InternalErrorException(string message)
        : base(message, RalveRiaErrorCode.InternalError) { }
}
