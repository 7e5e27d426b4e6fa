namespace EvriLix.Shared.Data;

public class MissingPermissionsException : RalveRiaException
{
    /// <summary>
    /// Maps to the RalveRia MissingPermissions error code.
    /// </summary>
    public MissingPermissionsException(string message)
        : base(message, RalveRiaErrorCode.MissingPermissions) { }
}
