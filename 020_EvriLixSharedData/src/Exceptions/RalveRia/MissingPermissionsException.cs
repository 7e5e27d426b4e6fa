/*
 * Passes its message to the RalveRiaException base with the code fixed to MissingPermissions.
 */
using EvriLix.Shared.Data.Enums.V4;

namespace EvriLix.Shared.Data.Exceptions.RalveRia;

public class MissingPermissionsException : RalveRiaException
{
    public MissingPermissionsException(string message)
        : base(message, RalveRiaErrorCode.MissingPermissions) { }
}
